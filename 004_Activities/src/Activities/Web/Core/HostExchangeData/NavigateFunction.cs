/*
 * A host message naming the "navigate" function, with the target address serialized as the JSON
 * "url" field, empty by default.
 */
using Newtonsoft.Json;

namespace Activities.Web.Core.HostExchangeData;

/// <summary>
/// Opens Url in the tab.
/// </summary>
internal sealed class NavigateFunction(string instanceId, int tabId = 0, int timeoutMs = 0)
    : AbstractFunction(instanceId, tabId, timeoutMs)
{
    public override string Function => "navigate";
    [JsonProperty("url")] public string Url { get; set; } = string.Empty;
}
