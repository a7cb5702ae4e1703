using System.Runtime.Serialization;
using BR.Serialization;

namespace Web.Core.Browsers.Chromium;

/// <summary>
/// What is saved of a browser tab: its id and the name of the browser's link, enough to attach
/// to the same tab again.
/// </summary>
[DataContract]
public abstract class ChromiumBrowserIdentifier(int tabId, string pipeName) : ISerializableIdentifier<ChromiumBrowser>
{
    [DataMember]
    public int TabId { get; private set; } = tabId;

    [DataMember]
    public string PipeName { get; private set; } = pipeName;

    /// <summary>A browser attached to the saved tab.</summary>
    public abstract ChromiumBrowser ToObject();
}
