/*
 * Builds a SeleniumBrowser that drives Edge. Each constructor starts an EdgeDriver from the
 * web-driver directory with options from CreateOptions, and those options also carry any caller
 * arguments.
 */
using OpenQA.Selenium.Edge;
using EvvivioRpa.Paths.Helpers;
using Web.Core.Browsers.Selenium.Helpers;

namespace Web.Core.Browsers.Selenium.Edge
{
  public class EdgeSeleniumBrowser : SeleniumBrowser
  {
    public EdgeSeleniumBrowser()
      : base(new EdgeDriver(AppDirectories.PathToWebDriver, CreateOptions()))
    {
    }

    public EdgeSeleniumBrowser(params string[] args)
      : base(new EdgeDriver(AppDirectories.PathToWebDriver, CreateOptions(args)))
    {
    }

    /// <summary>
    /// The parameterless constructor calls this with an empty array, so AddArguments adds nothing
    /// in that case.
    /// </summary>
    private static EdgeOptions CreateOptions(params string[] arguments)
    {
      var options = new EdgeOptions();
      // Normal makes navigation wait for the page's full load before it returns.
      options.PageLoadStrategy = OpenQA.Selenium.PageLoadStrategy.Normal;
      options.UnhandledPromptBehavior = OpenQA.Selenium.UnhandledPromptBehavior.Ignore;
      options.AddArguments(arguments);
      return options;
    }
  }
}
