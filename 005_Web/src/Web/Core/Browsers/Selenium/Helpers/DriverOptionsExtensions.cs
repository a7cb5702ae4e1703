/*
 * Fluent wrappers over AddArguments that return the same options object, so arguments can be added
 * inside a constructor call, as the Opera browser does.
 */
using OpenQA.Selenium.Chrome;
using OpenQA.Selenium.Chromium;
using OpenQA.Selenium.Firefox;

namespace Web.Core.Browsers.Selenium.Helpers;

internal static class DriverOptionsExtensions
{
    public static ChromeOptions WithArguments(this ChromeOptions options, params string[] args) {
        options.AddArguments(args);
		return options;
	}

    public static FirefoxOptions WithArguments(this FirefoxOptions options, params string[] args) {
        options.AddArguments(args);
		return options;
	}
}
