// Stands in for the DotNetSeleniumExtras.WaitHelpers package, which is not served: only the
// conditions that folder 005 passes to WebDriverWait.Until.
using OpenQA.Selenium;

namespace SeleniumExtras.WaitHelpers;

/// <summary>Conditions for <c>WebDriverWait.Until</c>: each gives null (or false) to keep waiting.</summary>
public static class ExpectedConditions
{
    /// <summary>
    /// The element itself once it is displayed and enabled; null while it is not, or when it has
    /// gone from the page (stale), so the wait tries again.
    /// </summary>
    public static Func<IWebDriver, IWebElement?> ElementToBeClickable(IWebElement element)
    {
        ArgumentNullException.ThrowIfNull(element);
        return _ =>
        {
            try
            {
                return element.Displayed && element.Enabled ? element : null;
            }
            catch (StaleElementReferenceException)
            {
                return null;
            }
        };
    }
}
