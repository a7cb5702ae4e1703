/*
 * Holds the settings a browser builder collects before it builds: browser type, launch arguments,
 * URL, timeout, tab choice by id, header or URL, incognito flag and cancellation token.
 */
using Web.Core;

namespace Activities.Web.Core.CoreBrowsers;

public sealed class CoreBrowserBuilderOptions
{
    public BrowserType BrowserType { get; set; }

    public string? Url { get; set; }

    public int? Timeout { get; set; }

    public string? LaunchArguments { get; set; }

    public string? TabHeader { get; set; }

    public string? TabUrl { get; set; }

    public int? TabId { get; set; }

    public bool IsIncognito { get; set; }

    public CancellationToken CancellationToken { get; set; } = CancellationToken.None;
}
