/*
 * Builds a SeleniumBrowser that drives Firefox from a driver service in the web-driver directory
 * plus page-load and prompt options. The argument-taking constructor adds caller arguments on top
 * through WithArguments.
 */
using OpenQA.Selenium.Firefox;
using EvvivioRpa.Paths.Helpers;
using Web.Core.Browsers.Selenium.Helpers;

namespace Web.Core.Browsers.Selenium.Firefox
{
  public class FirefoxSeleniumBrowser : SeleniumBrowser
  {
    public FirefoxSeleniumBrowser()
      : base(new FirefoxDriver(CreateService(), CreateOptions()))
    {
    }

    public FirefoxSeleniumBrowser(params string[] args)
      : base(new FirefoxDriver(CreateService(), CreateOptions().WithArguments(args)))
    {
    }

    private static FirefoxDriverService CreateService()
    {
      var service = FirefoxDriverService.CreateDefaultService(AppDirectories.PathToWebDriver);
      // On Windows the service host is set to the IPv6 loopback address "::1" instead of its
      // default.
      if (OperatingSystem.IsWindows())
        service.Host = "::1";
      return service;
    }

    /// <summary>
    /// Unlike the Edge helpers, this takes no arguments; the constructor adds them afterward
    /// through WithArguments.
    /// </summary>
    private static FirefoxOptions CreateOptions()
    {
      var options = new FirefoxOptions();
      options.PageLoadStrategy = OpenQA.Selenium.PageLoadStrategy.Normal;
      options.UnhandledPromptBehavior = OpenQA.Selenium.UnhandledPromptBehavior.Ignore;
      return options;
    }
  }
}
