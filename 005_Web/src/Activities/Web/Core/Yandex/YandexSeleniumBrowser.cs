/*
 * Starts Yandex Browser through a ChromeDriver that runs the yandexdriver binary from the
 * web-driver folder, with the shared Chrome options plus any caller arguments. On Windows the
 * options are used as they are. Elsewhere the browser executable is looked up on PATH and, if
 * found, set as the binary.
 */
using System;
using System.Linq;
using System.IO;

using Web.Core.Browsers.Selenium;
using Web.Core.Browsers.Selenium.Helpers;
using EvvivioRpa.Paths.Helpers;

using OpenQA.Selenium.Chrome;

namespace Activities.Web.Core.Yandex;

public class YandexSeleniumBrowser : SeleniumBrowser
{
	/// <summary>
	/// Creates new instance of <see cref="YandexSeleniumBrowser"/>
	/// </summary>
	public YandexSeleniumBrowser() 
		: this(Array.Empty<string>()) { }

	/// <summary>
	/// Creates new instance of <see cref="YandexSeleniumBrowser"/>
	/// </summary>
	/// <param name="args">Additional arguments</param>
	public YandexSeleniumBrowser(params string[] args)
		: base(CreateWebDriver(args)) { }

	private static ChromeDriver CreateWebDriver(string[] args)
	{
		var options = CreateOptions();
		// An empty array, as from the parameterless constructor, adds no arguments.
		if (args.Length > 0)
		{
			options.WithArguments(args);
		}

		return new ChromeDriver(CreateChromeDriverService(), options);
	}

	private static readonly bool _isWindows = OperatingSystem.IsWindows();
	private static readonly string _driverName = _isWindows ? "yandexdriver.exe" : "yandexdriver";

	private static ChromeDriverService CreateChromeDriverService() =>
		ChromeDriverService.CreateDefaultService(AppDirectories.PathToWebDriver, _driverName);

	private static ChromeOptions CreateOptions()
	{
		var options = Helpers.CreateChromeOptions.CreateOptions();
		if (_isWindows)
		{
			return options;
		}

		var browserNames = new[] { "yandex-browser-stable", "yandex-browser" };
		// Each PATH directory is checked for yandex-browser-stable before yandex-browser, and the
		// first hit wins. With PATH unset the result is null and the options stay unchanged.
		var firstExisted = Environment.GetEnvironmentVariable("PATH")?
			.Split(Path.PathSeparator)
			.Where(Directory.Exists)
			.SelectMany(directory => browserNames.SelectMany(browserName => Directory.EnumerateFiles(directory, browserName)))
			.FirstOrDefault();

		if (firstExisted is not null)
		{
			options.AddArguments("--remote-debugging-pipe");
			options.BinaryLocation = firstExisted;
		}
		return options;
	}
}
