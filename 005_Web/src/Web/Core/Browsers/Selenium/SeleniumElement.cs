/*
 * Wraps one Selenium element together with the frame indices that lead from the top document down
 * to the frame holding it. Each operation first walks that path, does its work, then calls
 * TrySwitchToFrame on the driver. Elements found beneath this one get the same path, so they can
 * be used on their own later. Highlight instead ends on the default content and restores the
 * colour later on another thread.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

using Web.Core.Browsers.Selenium.Helpers;

using OpenQA.Selenium;
using OpenQA.Selenium.Interactions;
using OpenQA.Selenium.Support.UI;
using SeleniumExtras.WaitHelpers;

namespace Web.Core.Browsers.Selenium;

public class SeleniumElement : WebElement
{
	public SeleniumElement(IWebElement element) : this(element, [])
	{ }

	public SeleniumElement(IWebElement element, IEnumerable<int> parentFrameIndices)
	{
		WebElement = element ?? throw new ArgumentNullException(nameof(element));
		// Null when the element is not Selenium's own WebElement type or its driver is not a
		// WebDriver; only Highlight checks for this.
		WrappedDriver = (element as OpenQA.Selenium.WebElement)?.WrappedDriver as WebDriver;
		// Indices are applied in order, each relative to the frame entered before it; an empty
		// list means the top document.
		ParentFrameIndices = parentFrameIndices ?? throw new ArgumentNullException(nameof(parentFrameIndices));
	}

	protected IEnumerable<int> ParentFrameIndices { get; }

	protected IWebElement WebElement { get; }

	protected WebDriver WrappedDriver { get; }

	public override List<WebElement> All()
	{
		TrySwitchToDirectParentFrame();
		// Children are wrapped with this element's frame path, so calls on them enter the same frame.
		var children = GetChildrenByXPath(".//*");
		WrappedDriver.TrySwitchToFrame();

		return children;
	}

	public override void Click(int timeout_ms = 10_000, CancellationToken ct = default)
	{
		TrySwitchToDirectParentFrame();
		if (timeout_ms > 0)
		{
			// Waits until the element is visible and enabled; WebDriverWait throws a timeout
			// exception if that never happens, so no click is sent.
			new WebDriverWait(WrappedDriver, TimeSpan.FromMilliseconds(timeout_ms)).Until(ExpectedConditions.ElementToBeClickable(WebElement)).Click();
		}
		else
		{
			WebElement.Click();
		}

		WrappedDriver.TrySwitchToFrame();
	}

	public override void DoubleClick(int timeout_ms = 10_000, CancellationToken ct = default)
	{
		TrySwitchToDirectParentFrame();
		if (timeout_ms > 0)
		{
			new WebDriverWait(WrappedDriver,
				TimeSpan.FromMilliseconds(timeout_ms)).Until(ExpectedConditions.ElementToBeClickable(WebElement));
			// Both branches send the same double-click; a positive timeout only adds the wait for
			// a clickable element first.
			new Actions(WrappedDriver).DoubleClick(WebElement).Build().Perform();
		}
		else
		{
			new Actions(WrappedDriver).DoubleClick(WebElement).Build().Perform();
		}

		WrappedDriver.TrySwitchToFrame();
	}

	/// <summary>
	/// The scripts run after entering the element's frame path, and add the offsets of the frames
	/// around it. Outside IE (no ActiveXObject) the top window's outer-minus-inner size is added,
	/// e.g. rect left 100, screenLeft 0, outerWidth 1296, innerWidth 1280 gives 116.
	/// </summary>
	public override Rectangle GetAbsolutePosition(int timeout_ms)
	{
		TrySwitchToDirectParentFrame();
		// GetClientRects returns an empty array when the element is “Within a nested HTML document”
		// Use getBoundingClientRect
		var left = WrappedDriver.ExecuteScript(
			@"
let elementLeft = arguments[0].getBoundingClientRect().left;
let view = window;
while (view !== view.parent && view.frameElement) {
    elementLeft += view.frameElement.getBoundingClientRect().left + view.frameElement.clientLeft;
    view = view.parent;
}
elementLeft += view.screenLeft;

if (view.ActiveXObject === undefined) {
    elementLeft += view.outerWidth - view.innerWidth;
}

return elementLeft;
",
			WebElement);

		var top = WrappedDriver.ExecuteScript(
			@"
let elementTop = arguments[0].getBoundingClientRect().top;
let view = window;
while (view !== view.parent && view.frameElement) {
    elementTop += view.frameElement.getBoundingClientRect().top + view.frameElement.clientTop;
    view = view.parent;
}
elementTop += view.screenTop;

if (view.ActiveXObject === undefined) {
    elementTop += view.outerHeight - view.innerHeight;
}

return elementTop;
",
			WebElement);
		
		// Read while still inside the element's frame path, before the driver switches away.
		var size = WebElement.Size;
		WrappedDriver.TrySwitchToFrame();
		// The scripts return JavaScript numbers; Convert.ToInt32 rounds fractional pixel values to
		// the nearest whole pixel.
		return new(new(Convert.ToInt32(left), Convert.ToInt32(top)), size);
	}

	public override List<WebElement> GetChildElements()
	{
		TrySwitchToDirectParentFrame();
		var children = GetChildrenByXPath("*");
		WrappedDriver.TrySwitchToFrame();

		return children;
	}

	public override string GetProperty(string propertyName)
	{
		TrySwitchToDirectParentFrame();
		var value = WebElement.GetDomProperty(propertyName);
		WrappedDriver.TrySwitchToFrame();

		return value;
	}

	public override string GetText()
	{
		TrySwitchToDirectParentFrame();
		string value;

		// For inputs the value attribute is returned, falling back to the rendered text only when
		// the attribute is null.
		if (StringComparer.OrdinalIgnoreCase.Equals(WebElement.TagName, "input"))
		{
			value = WebElement.GetAttribute("value") ?? WebElement.Text;
		}
		else
		{
			value = WebElement.Text;
		}

		WrappedDriver.TrySwitchToFrame();

		return value;
	}

	public override string GetInnerText()
	{
		string value = string.Empty;

		TrySwitchToDirectParentFrame();

		// Inputs try value first, then the same innerText and Text chain used for other elements.
		if (StringComparer.OrdinalIgnoreCase.Equals(WebElement.TagName, "input"))
		{
			value = WebElement.GetAttribute("value");

			// fallback to innerText when the 'value' attribute is null or empty
			if (string.IsNullOrEmpty(value))
			{
				value = WebElement.GetDomProperty("innerText");

				// fallback to Text property when the 'innerText' property within the DOM is null or empty
				if (string.IsNullOrEmpty(value))
				{
					value = WebElement.Text;
				}
			}
		}
		else
		{
			value = WebElement.GetDomProperty("innerText");

			// fallback to Text property when the 'innerText' property within the DOM is null or empty
			if (string.IsNullOrEmpty(value))
			{
				value = WebElement.Text;
			}
		}

		WrappedDriver.TrySwitchToFrame();

		return value;
	}

	public override void Highlight(int duration_ms)
	{
		if (WrappedDriver is not null)
		{
			TrySwitchToDirectParentFrame();

			var previousBackground = WebElement.GetCssValue("background");
			var args = new object[] { WebElement };
			WrappedDriver.ExecuteScript("arguments[0].style.background = \"#ff8c00\"", args);

			// Not awaited: the method returns at once, and the original background is written back
			// after duration_ms on a thread-pool thread, without re-entering the frame path.
			_ = Task.Delay(duration_ms).ContinueWith(_ =>
			{
				WrappedDriver.ExecuteScript("arguments[0].style.background = arguments[1]", args[0], previousBackground);
			});

			WrappedDriver.SwitchTo().DefaultContent();
		}
	}

	public override string MemberCall(string customFunction)
	{
		TrySwitchToDirectParentFrame();

		// Whole-word matches of element become arguments[0], so "return element.value" runs as
		// "return arguments[0].value" with this element passed in. A null result becomes an empty
		// string.
		var customFunctionEscaped = Regex.Replace(customFunction, @"\belement\b", "arguments[0]");
		var value = WrappedDriver.ExecuteScript(customFunctionEscaped, WebElement);
		WrappedDriver.TrySwitchToFrame();

		return value?.ToString() ?? string.Empty;
	}

	public override void SelectOption()
	{
		TrySwitchToDirectParentFrame();

		// Only an option whose direct parent is a select gets chosen, by its visible text; any
		// other element passes through with no effect.
		var parrentElement = WebElement.FindElement(By.XPath("./.."));
		if (StringComparer.OrdinalIgnoreCase.Equals(parrentElement.TagName, "select"))
		{
			new SelectElement(parrentElement).SelectByText(WebElement.Text);
		}

		WrappedDriver.TrySwitchToFrame();
	}

	public override void SendKeys(string text)
	{
		TrySwitchToDirectParentFrame();
		// Clearing first makes the text replace the current value rather than add to it.
		WebElement.Clear();
		WebElement.SendKeys(text);
		WrappedDriver.TrySwitchToFrame();
	}

	protected bool TrySwitchToDirectParentFrame()
	{
		// Always starts from the top document, so the path works whichever frame the driver was
		// in; the result is always true.
		WrappedDriver.SwitchTo().DefaultContent();
		foreach (var parentFrameID in ParentFrameIndices)
		{
			WrappedDriver.SwitchTo().Frame(parentFrameID);
		}
		return true;
	}

	private List<WebElement> GetChildrenByXPath(string xpath)
	{
		List<WebElement> foundElements = new();
		var nestedChildren = WebElement.FindElements(By.XPath(xpath));
		foreach (var nestedChild in nestedChildren)
		{
			// Each found element inherits this element's frame path, since XPath lookups from an
			// element stay inside its document.
			foundElements.Add(new SeleniumElement(nestedChild, ParentFrameIndices));
		}
		return foundElements;
	}
}
