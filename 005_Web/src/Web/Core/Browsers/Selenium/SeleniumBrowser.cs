using System;
using System.Collections.Generic;
using System.Linq;

using System.Threading.Tasks;
using System.Threading;

using Web.Core.Browsers.Selenium.Helpers;
using Web.Core.Helpers;
using Web.Core.Properties;

using OpenQA.Selenium;
using OpenQA.Selenium.Support.Extensions;
using SeleniumExtras.WaitHelpers;

using Activities.Web.Selenium.Core.Properties;


namespace Web.Core.Browsers.Selenium;

/// <summary>
/// Base for all Selenium-backed browsers; subclasses only build the driver. Page-level calls reset
/// to the top document first, since element operations switch frames.
/// </summary>
public abstract class SeleniumBrowser : WebBrowser
{
	protected SeleniumBrowser(WebDriver remoteWebDriver)
    {
		Driver = remoteWebDriver ?? throw new ArgumentNullException(nameof(remoteWebDriver));
    }

	public override string URL => Driver.Url;

	public WebDriver Driver { get; }

	protected INavigation Navigation => Driver.Navigate();

	public override void Close()
	{
		// Must switch to default frame, if not - will error
		Driver.SwitchTo().DefaultContent();
		Driver.Quit();
	}

	public override string ExecuteJSCode(string jscode, int timeoutMs)
	{
		// Switch to default frame. Needed for Async JS, because it executes in default content.
		Driver.SwitchTo().DefaultContent();

		// The prior timeout is kept so the finally block can restore it. A driver that cannot
		// report it is treated as TimeSpan.MaxValue.
		var timeouts = Driver.Manage().Timeouts();
		TimeSpan startTimeOut;
		try
		{
			startTimeOut = timeouts.AsynchronousJavaScript;
		}
		catch
		{
			startTimeOut = TimeSpan.MaxValue;
		}

		// A timeoutMs of 0 reuses the current timeout in milliseconds, e.g. 30 s stays 30 000; any
		// other value is used as given.
		Driver.Manage().Timeouts().AsynchronousJavaScript = TimeSpan.FromMilliseconds((timeoutMs == 0) ? startTimeOut.Ticks / TimeSpan.TicksPerMillisecond : timeoutMs);

		try
		{
			// A null script result returns null; anything else is returned through ToString.
			return Driver.ExecuteScript(jscode)?.ToString();
		}
		finally
		{
			Driver.Manage().Timeouts().AsynchronousJavaScript = startTimeOut;
		}
	}

	/// <summary>
	/// Pause between two tries of a <see cref="FindElement"/> that has a timeout.
	/// </summary>
	private const int FindElementRetryDelayMilliseconds = 100;

	/// <summary>
	/// Searches for the single element within the current context.
	/// </summary>
	/// <param name="path">The path to the element.</param>
	/// <param name="searchBy">Method should be used to search for element.</param>
	/// <param name="timeoutMilliseconds">Maximum wait time to find the element in milliseconds, where 0 is an immediate element search, negative value is an infinite search.</param>
	/// <param name="checkPauseOrCancel">A delegate to be called between element searches.</param>
	/// <param name="ct">The token to request a cancellation of the search.</param>
	/// <returns>The first element matching the criteria or <see langword="null"/> if no element has been found.</returns>
	public override WebElement FindElement(string path, ElementSearchBy searchBy, int timeoutMilliseconds, Action checkPauseOrCancel, CancellationToken ct = default)
	{
		var by = GetByOption(searchBy, path);
		SeleniumElement el = null;
		// Positive timeouts retry until found, timed out or ct is cancelled. Both 0 and negative
		// values make one immediate search.
		if (timeoutMilliseconds > 0)
		{
			var cancellationTokenSource = new CancellationTokenSource(timeoutMilliseconds);
			var linkedToken = CancellationTokenSource.CreateLinkedTokenSource(cancellationTokenSource.Token, ct).Token;

			while (!linkedToken.IsCancellationRequested)
			{
				el = Driver.FindElementOnAllPage(by);
				if (el is not null)
				{
					break;
				}

				// Between tries a paused or stopped run gets its say, then the search waits a little
				// (less if the time runs out first) instead of hammering the driver.
				checkPauseOrCancel?.Invoke();
				linkedToken.WaitHandle.WaitOne(FindElementRetryDelayMilliseconds);
			}
		}
		else
		{
			el = Driver.FindElementOnAllPage(by);
		}

		// When time runs out el is still null, so a timeout returns null rather than throwing.
		return el;
	}

	public override List<WebElement> FindElements(string path, ElementSearchBy searchBy, int timeoutMilliseconds, Action checkPauseOrCancel, CancellationToken ct = default)
	{
		var by = GetByOption(searchBy, path);
		// One immediate search; OfType keeps only results that are WebElement.
		return Driver.FindElementsOnAllPage(by).OfType<WebElement>().ToList();
	}

	public override IReadOnlyList<string> GetOpenedTabs()
	{
		// Reading titles switches to each tab, so the starting tab is restored afterwards.
		var startTabHandle = Driver.CurrentWindowHandle;
		var tabNames = Driver.WindowHandles.Select(GetTabTitle).ToArray();

		if (Driver.CurrentWindowHandle != startTabHandle)
		{
			Driver.SwitchTo().Window(startTabHandle);
		}

		return tabNames;
	}

	public override string GetHTML()
	{
		Driver.SwitchTo().DefaultContent();
		return Driver.PageSource;
	}

	public override void GoBack(int timeoutMilliseconds)
	{
		Driver.SwitchTo().DefaultContent();
		Navigation.Back();
	}

	public override void GoForward(int timeoutMilliseconds)
	{
		Driver.SwitchTo().DefaultContent();
		Navigation.Forward();
	}

	public override void Navigate(string url, int timeoutMilliseconds)
	{
		Driver.SwitchTo().DefaultContent();
		// A blank or whitespace url leaves the page as it is.
		if (!string.IsNullOrWhiteSpace(url))
		{
			url = GuardUrl(url);

			if (timeoutMilliseconds > 0)
			{
				Exception error = null;
				// GoToUrl runs on a pool thread so the caller can stop waiting after the timeout;
				// the task itself keeps running.
				var complete = Task.Run(() =>
				{
					try
					{
						Navigation.GoToUrl(url);
					}
					catch (Exception ex)
					{
						error = ex;
					}
				}).Wait(timeoutMilliseconds);

				// The error is checked first, so a navigation failure within the window surfaces
				// as itself, not as a timeout.
				if (error is not null)
				{
					throw error;
				}

				if (!complete)
				{
					throw new TimeoutException(string.Format(SeleniumResources.NavigateUrlTimeoutFormat, url));
				}
			}
			else
			{
				Navigation.GoToUrl(url);
			}
		}
	}

	public override void RefreshPage(int timeoutMilliseconds)
	{
		Navigation.Refresh();
	}

	public override void CreateTab()
	{
		// Internet Explorer gets a real Ctrl+T keystroke. Other browsers open a window by script,
		// and the new handle is taken to be the last in WindowHandles.
		if (Driver.Capabilities.GetCapability("browserName").ToString().ToLower() == "internet explorer")
		{
			Driver.FindElement(By.CssSelector("body")).SendKeys(Keys.Control + "t");
		}
		else
		{
			// The code below will do the same as ctr + t:
			Driver.ExecuteJavaScript("window.open()");
			Driver.SwitchTo().Window(Driver.WindowHandles.Last());
		}
	}

	/// <summary>
	/// tabTitle is a wildcard pattern. The first matching tab stays current because GetTabTitle
	/// switches to each tab in turn. With no match an exception is thrown and the last tab checked
	/// stays current.
	/// </summary>
	public override void SwitchToTab(string tabTitle)
	{
		var title_regex = RegexHelpers.CreateRegexFromWildcardQuery(tabTitle);
		foreach (string openedWindowTitle in Driver.WindowHandles)
		{
			var tabTitleName = GetTabTitle(openedWindowTitle);
			if (title_regex.IsMatch(tabTitleName))
			{
				return;
			}
		}
		throw new Exception(string.Format(Resources.Error_TabIsNotFound, tabTitle));
	}

	public override void WaitLoad(CancellationToken ct = default, int timeoutMilliseconds = 10_000)
	{
		WaitLoad(Driver, timeoutMilliseconds);
	}

	public override void CloseBrowser()
	{
		Close();
	}

	/// <summary>
	/// Waits until the top document and every frame report readyState "complete"; WebDriverWait
	/// throws when the time runs out.
	/// </summary>
	internal static void WaitLoad(IWebDriver webDriver, int timeoutMilliseconds)
	{
		var wait = new OpenQA.Selenium.Support.UI.WebDriverWait(webDriver, TimeSpan.FromMilliseconds(timeoutMilliseconds));
		Func<IWebDriver, bool> isLoaded;
		do
		{
			//Check main document and all frames
			isLoaded = driver =>
			{
				driver.SwitchTo().DefaultContent();
				if (!((IJavaScriptExecutor)driver).ExecuteScript("return document.readyState").Equals("complete"))
				{
					return false;
				}

				foreach (var frame in driver.GetAllFrames())
				{
					try
					{
						// Frame switches are relative, so each frame is entered from the top
						// document.
						driver.SwitchTo().DefaultContent();
						driver.SwitchTo().Frame(frame);
					}
					catch
					{
						// A frame that cannot be entered counts as not loaded, so the wait polls
						// again.
						return false;
					}

					if (!((IJavaScriptExecutor)driver).ExecuteScript("return document.readyState").Equals("complete"))
					{
						return false;
					}
				}
				return true;
			};
		} while (!wait.Until(isLoaded));

		webDriver.SwitchTo().DefaultContent();
	}

	private static By GetByOption(ElementSearchBy searchBy, string path)
	{
		// Only Id, Class, Name and XPath are supported; any other value throws.
		return searchBy switch
		{
			ElementSearchBy.Id => By.Id(path),
			ElementSearchBy.Class => By.ClassName(path),
			ElementSearchBy.Name => By.Name(path),
			ElementSearchBy.XPath => By.XPath(path),
			_ => throw new ArgumentOutOfRangeException(nameof(searchBy)),
		};
	}

	/// <summary>
	/// Leaves the driver on that tab; callers restore or rely on it.
	/// </summary>
	private string GetTabTitle(string windowHandle)
	{
		Driver.SwitchTo().Window(windowHandle);
		return Driver.ExecuteScript("return document.title").ToString();
	}
}
