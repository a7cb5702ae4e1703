/*
 * Starts Internet Explorer through the IE driver found in the web-driver folder, passing an
 * optional command-line string to the browser.
 */
using OpenQA.Selenium.IE;

using EvvivioRpa.Paths.Helpers;

namespace Web.Core.Browsers.Selenium.InternetExplorer;

public class IESeleniumBrowser : SeleniumBrowser
{
	public IESeleniumBrowser() : base(
		new InternetExplorerDriver(
			AppDirectories.PathToWebDriver,
			CreateOptions(string.Empty)))
	{ }

	public IESeleniumBrowser(string arguments) : base(
		new InternetExplorerDriver(
			AppDirectories.PathToWebDriver,
			CreateOptions(arguments)))
	{ }

	/// <summary>
	/// An empty string, from the parameterless constructor, leaves the CreateProcess launch off;
	/// any other string turns it on alongside the arguments.
	/// </summary>
	private static InternetExplorerOptions CreateOptions(string arguments)
	{
		return new()
		{
			PageLoadStrategy = OpenQA.Selenium.PageLoadStrategy.Normal,
			UnhandledPromptBehavior = OpenQA.Selenium.UnhandledPromptBehavior.Ignore,
			BrowserCommandLineArguments = arguments,
			ForceCreateProcessApi = !string.IsNullOrEmpty(arguments)
		};
	}
}
