/*
 * Builds the shared Chrome-style options that the Chromium-based browsers start from: normal page
 * loading, prompts left unhandled, and, when the browser-extensions feature flag is on, one .crx
 * extension.
 */
using System;
using System.Linq;
using System.IO;

using Evvivio.Common.FeatureFlags;

using OpenQA.Selenium;
using OpenQA.Selenium.Chrome;

namespace Activities.Web.Core.Helpers;

internal static class CreateChromeOptions
{
	/// <summary>
	/// Resolved once, next to the running executable, or under the current directory if the process
	/// path has no directory part.
	/// </summary>
	private static readonly string _extensionFolderPath =
		Path.Combine(Path.GetDirectoryName(Environment.ProcessPath) ?? Environment.CurrentDirectory,
			"BrowserExtensions", "Selenium");

	/// <summary>
	/// Gets new instance of <see cref="ChromeOptions"/>
	/// </summary>
	internal static ChromeOptions CreateOptions()
	{
		var options = new ChromeOptions
		{
			PageLoadStrategy = PageLoadStrategy.Normal,
			UnhandledPromptBehavior = UnhandledPromptBehavior.Ignore
		};

		if (RpaFeatureManager.Default.IsEnabled(Features.BrowserExtensions))
		{
			var extensionPath = Directory.GetFiles(_extensionFolderPath, "*.crx").FirstOrDefault();
			if (extensionPath is not null)
			{
				options.AddExtension(extensionPath);
			}
		}

		return options;
	}
}
