using Activities.Web.Chromium.Core.Properties;

namespace Activities.Web.Core.CoreBrowsers;

/// <summary>
/// No open tab has the address asked for.
/// </summary>
public sealed class AttachToTabUrlException : Exception
{
    public AttachToTabUrlException() : base(ChromiumResources.AttachToTabUrl_Error_TabIsNotFound)
    { }
}
