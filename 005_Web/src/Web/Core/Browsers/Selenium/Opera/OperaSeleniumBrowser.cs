/*
 * Starts Opera through a ChromeDriver whose service runs the operadriver binary from the
 * web-driver folder, using the shared Chrome options.
 */
using System;

using EvvivioRpa.Paths.Helpers;

using OpenQA.Selenium.Chrome;

using static Web.Core.Browsers.Selenium.Helpers.DriverOptionsExtensions;
using Activities.Web.Core.Helpers;

namespace Web.Core.Browsers.Selenium.Opera;

/// <summary>
/// A call with no arguments binds to the parameterless constructor; the params one always appends
/// its arguments, even an empty array.
/// </summary>
public class OperaSeleniumBrowser : SeleniumBrowser
{
	/// <summary>
	/// Chosen once per process: the .exe name on Windows, the bare name elsewhere.
	/// </summary>
	private static readonly string _driverName = OperatingSystem.IsWindows() ? "operadriver.exe" : "operadriver";

	/// <summary>
	/// Creates new instance of <see cref="OperaSeleniumBrowser"/>
	/// </summary>
	public OperaSeleniumBrowser() : base(
		new ChromeDriver(
			ChromeDriverService.CreateDefaultService(AppDirectories.PathToWebDriver, _driverName),
			CreateChromeOptions.CreateOptions())
	) { }

	/// <summary>
	/// Creates new instance of <see cref="OperaSeleniumBrowser"/>
	/// </summary>
	/// <param name="args">Additional arguments</param>
	public OperaSeleniumBrowser(params string[] args) : base(
		new ChromeDriver(
			ChromeDriverService.CreateDefaultService(AppDirectories.PathToWebDriver, _driverName),
			CreateChromeOptions.CreateOptions().WithArguments(args))
	) { }
}
