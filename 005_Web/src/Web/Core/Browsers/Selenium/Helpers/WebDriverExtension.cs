using System.Collections.ObjectModel;
using Web.Core.Browsers.Selenium;
using OpenQA.Selenium;

namespace Web.Core.Browsers.Selenium.Helpers
{
  /// <summary>
  /// Extension methods that walk the main document and every nested frame, recording each element's
  /// frame path as a list of frame indices from the top.
  /// </summary>
  internal static class WebDriverExtension
  {
    /// <summary>
    /// Finds an element within the current page or any nested frames by iterating through frames.
    /// </summary>
    /// <param name="driver">The WebDriver instance.</param>
    /// <param name="locator">The By locator for the element.</param>
    /// <returns>The found SeleniumElement or null if not found.</returns>
    public static SeleniumElement FindElementOnAllPage(this IWebDriver driver, By locator)
    {
      // Start from the main document
      driver.TrySwitchToFrame();
      var initialIndices = new Stack<int>();
      // Search in the main document
      SeleniumElement? result = FindElementInCurrentFrame(driver, locator, initialIndices);
      // Back to the main document so the caller is never left inside a nested frame, whether or
      // not the element was found.
      driver.TrySwitchToFrame();
      return result;
    }

    /// <summary>
    /// Recursively searches for an element within the current frame and its nested frames.
    /// </summary>
    /// <param name="driver">The WebDriver instance.</param>
    /// <param name="locator">The By locator for the element.</param>
    /// <param name="frameIndices">A stack tracking the frame indices to reconstruct the path.</param>
    /// <returns>The found SeleniumElement or null if not found in this frame hierarchy.</returns>
    private static SeleniumElement? FindElementInCurrentFrame(IWebDriver driver, By locator, Stack<int> frameIndices)
    {
      try
      {
        // Attempt to find the element in the current frame
        IWebElement element = driver.FindElement(locator);
        // The stack enumerates innermost first, so it is reversed to give the path outermost
        // first; a match in the main document gets an empty path.
        return new SeleniumElement(element, frameIndices.Reverse().ToArray());
      }
      catch
      {
        // Element not found in current frame, continue to search within nested frames
      }

      // Find all nested frames within the current frame
      List<IWebElement> nestedFrames = [.. driver.FindElements(By.XPath("//*[self::iframe or self::frame]"))];

      // Search is depth-first in document order, so the first match wins even if a later frame
      // also holds one.
      for (int i = 0; i < nestedFrames.Count; i++)
      {
        IWebElement nestedFrame = nestedFrames[i];
        // Attempt to switch to the nested frame
        if (driver.TrySwitchToFrame(nestedFrame))
        {
          // Record the current frame index
          frameIndices.Push(i);

          // Recursively search within the nested frame
          SeleniumElement? found = FindElementInCurrentFrame(driver, locator, frameIndices);

          // Remove the frame index and switch back to the parent frame
          frameIndices.Pop();
          // Restore the parent before trying the next sibling, since the frame elements in
          // nestedFrames belong to this frame's document.
          driver.SwitchTo().ParentFrame();

          if (found != null)
          {
            return found;
          }
        }
      }

      // Element not found in this frame or its nested frames
      return null;
    }

    /// <summary>
    /// Attempts to switch to the specified frame.
    /// </summary>
    /// <param name="driver">The WebDriver instance.</param>
    /// <param name="frame">The IWebElement representing the frame.</param>
    /// <returns>True if the switch was successful; otherwise, false.</returns>
    internal static bool TrySwitchToFrame(this IWebDriver driver, IWebElement? frame = null)
    {
      // A null frame means the main document, which is also what the public searches use to reset
      // the driver.
      if (frame == null)
      {
        try
        {
          driver.SwitchTo().DefaultContent();
        }
        catch
        {
          return false;
        }
        return true;
      }
      else
      {
        try
        {
          driver.SwitchTo().Frame(frame);
          return true;
        }
        catch
        {
          return false;
        }
      }
    }

    /// <summary>
    /// Finds all elements matching the specified locator across the main page and all nested frames.
    /// </summary>
    /// <param name="driver">The WebDriver instance.</param>
    /// <param name="locator">The By locator for the elements.</param>
    /// <returns>An enumerable collection of found SeleniumElements.</returns>
    public static IEnumerable<SeleniumElement> FindElementsOnAllPage(this IWebDriver driver, By locator)
    {
      // Start from the main document
      driver.TrySwitchToFrame();
      var initialIndices = new Stack<int>();
      // Search in the main document
      var results = FindElementsInCurrentFrame(driver, locator, initialIndices);
      // Results are already built into a list, so returning to the main document here does not
      // affect them.
      driver.TrySwitchToFrame();
      return results;
    }

    /// <summary>
    /// Recursively searches for elements within the current frame and its nested frames.
    /// </summary>
    /// <param name="driver">The WebDriver instance.</param>
    /// <param name="locator">The By locator for the elements.</param>
    /// <param name="frameIndices">A stack tracking the frame indices to reconstruct the path.</param>
    /// <returns>An enumerable collection of found SeleniumElements within this frame hierarchy.</returns>
    private static IEnumerable<SeleniumElement> FindElementsInCurrentFrame(IWebDriver driver, By locator, Stack<int> frameIndices)
    {
      var foundElements = new List<SeleniumElement>();

      // Find elements in the current frame
      {
        ReadOnlyCollection<IWebElement> elementsInCurrentFrame = driver.FindElements(locator);
        // Copied once per frame so every element from this frame shares a path that later pushes
        // and pops cannot change.
        int[] indicesCopy = [.. frameIndices.Reverse()];
        foundElements.AddRange(elementsInCurrentFrame.Select(element => new SeleniumElement(element, indicesCopy)));
      }
      // Find all nested frames within the current frame
      IWebElement[] nestedFrames = [.. driver.FindElements(By.XPath("//*[self::iframe or self::frame]"))];

      // Index i counts iframe and frame elements together in document order, matching the index
      // recorded by the single-element search.
      for (int i = 0; i < nestedFrames.Length; i++)
      {
        IWebElement? nestedFrame = nestedFrames[i];
        // Attempt to switch to the nested frame
        if (driver.TrySwitchToFrame(nestedFrame))
        {
          // Record the current frame index
          frameIndices.Push(i);

          // Recursively find elements within the nested frame
          IEnumerable<SeleniumElement> nestedElements = FindElementsInCurrentFrame(driver, locator, frameIndices);
          foundElements.AddRange(nestedElements);

          // Back out one level
          frameIndices.Pop();
          // Without this step the next sibling would be looked up inside the frame just searched
          // and fail to switch.
          driver.SwitchTo().ParentFrame();
        }
      }

      return foundElements;
    }

    /// <summary>
    /// Retrieves all accessible frames within the current page, including nested frames.
    /// </summary>
    /// <param name="driver">The WebDriver instance.</param>
    /// <returns>An enumerable collection of IWebElements representing iframe and frame elements.</returns>
    internal static IEnumerable<IWebElement> GetAllFrames(this IWebDriver driver)
      => GetInternalFrames(driver);

    /// <summary>
    /// Recursively retrieves all accessible frames within the specified parent frame.
    /// </summary>
    /// <param name="driver">The WebDriver instance.</param>
    /// <param name="frame">The parent frame element (null to start from main content).</param>
    /// <returns>A collection of IWebElements representing nested frames.</returns>
    private static IEnumerable<IWebElement> GetInternalFrames(IWebDriver driver, IWebElement? frame = null)
    {
      var frames = new List<IWebElement>();

      try
      {
        // Switch to the specified frame. If frame is null, stay in the current content.
        if (frame != null)
        {
          driver.SwitchTo().Frame(frame);
        }
      }
      catch
      {
        // Cannot switch to the specified frame. Return empty collection.
        return frames;
      }

      // Collect all <iframe> and <frame> elements within the current frame.
      var currentFrames = new List<IWebElement>();
      // Iframes are listed before frames here, so order differs from document order when both tags
      // are present.
      currentFrames.AddRange(driver.FindElements(By.TagName("iframe")));
      currentFrames.AddRange(driver.FindElements(By.TagName("frame")));

      // Add the current frames to the accumulative list.
      frames.AddRange(currentFrames);

      // Recursively retrieve frames within each frame.
      foreach (var childFrame in currentFrames)
      {
        // Child frames are searched while this frame is current; the list holds every level
        // flattened, parents before their children.
        frames.AddRange(GetInternalFrames(driver, childFrame));
      }

      // Only step back up when this call switched in; the top call started in the caller's current
      // content and stays there.
      if (frame != null)
      {
        // Return to the parent frame so sibling frames stay reachable.
        driver.SwitchTo().ParentFrame();
      }

      return frames;
    }
  }
}
