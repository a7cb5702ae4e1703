/*
 * Builds a SeleniumBrowser that drives Chrome. Both constructors start a ChromeDriver from the
 * web-driver directory with options from CreateChromeOptions. The second constructor extends those
 * options with the caller's command-line arguments.
 */
using Activities.Web.Core.Helpers;
using OpenQA.Selenium.Chrome;
using EvvivioRpa.Paths.Helpers;
using Web.Core.Browsers.Selenium.Helpers;

namespace Web.Core.Browsers.Selenium.Chrome
{
  public class ChromeSeleniumBrowser : SeleniumBrowser
  {
    public ChromeSeleniumBrowser()
      : base(new ChromeDriver(AppDirectories.PathToWebDriver, CreateChromeOptions.CreateOptions()))
    {
    }

    public ChromeSeleniumBrowser(params string[] args)
      : base(new ChromeDriver(AppDirectories.PathToWebDriver, CreateChromeOptions.CreateOptions().WithArguments(args)))
    {
    }
  }
}
