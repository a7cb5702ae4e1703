/*
 * Immutable description of a web driver: its name, browser type, executable path, whether it is
 * installed and an optional version. Name and path must not be null; the version may be.
 */
using System;

using Web.Core.Enums;

namespace Web.Core.Browsers.Selenium;

public sealed class WebDriverInfo
{
	internal WebDriverInfo(string name, SeleniumBrowserType browserType, string fullPath, bool isInstalled, string? version = null)
	{
		Name = name ?? throw new ArgumentNullException(nameof(name));
		Browser = browserType;
		ExecutablePath = fullPath ?? throw new ArgumentNullException(nameof(fullPath));
		IsInstalled = isInstalled;
		Version = version;
	}

	public string Name { get; }

	public SeleniumBrowserType Browser { get; }

	public string ExecutablePath { get; }

	public bool IsInstalled { get; }
	 
	public string? Version { get; }
}
