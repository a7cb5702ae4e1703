/*
 * Builds a SeleniumBrowser that drives Edge through an explicitly created driver service. The
 * service points at the web-driver directory and uses a driver executable name chosen per
 * operating system. The options match those built by EdgeSeleniumBrowser.
 */
using OpenQA.Selenium.Edge;
using EvvivioRpa.Paths.Helpers;
using Web.Core.Browsers.Selenium.Helpers;

namespace Web.Core.Browsers.Selenium.EdgeChromium
{
  public class EdgeChromiumSeleniumBrowser : SeleniumBrowser
  {
    /// <summary>
    /// This is resolved once for the type: Windows needs the .exe suffix to find the driver file in
    /// that directory, and other systems use the bare name.
    /// </summary>
    private static readonly string _driverName = 
      OperatingSystem.IsWindows()
      ? "msedgedriver.exe"
      : "msedgedriver";

    public EdgeChromiumSeleniumBrowser()
      : base(new EdgeDriver(EdgeDriverService.CreateDefaultService(AppDirectories.PathToWebDriver, _driverName), CreateOptions()))
    {
    }

    /// <summary>
    /// Each instance builds its own driver service, and args go only into the browser options.
    /// </summary>
    public EdgeChromiumSeleniumBrowser(params string[] args)
      : base(new EdgeDriver(EdgeDriverService.CreateDefaultService(AppDirectories.PathToWebDriver, _driverName), CreateOptions(args)))
    {
    }

    private static EdgeOptions CreateOptions(params string[] arguments)
    {
      var options = new EdgeOptions();
      options.PageLoadStrategy = OpenQA.Selenium.PageLoadStrategy.Normal;
      options.UnhandledPromptBehavior = OpenQA.Selenium.UnhandledPromptBehavior.Ignore;
      options.AddArguments(arguments);
      return options;
    }
  }
}
