using Newtonsoft.Json;

namespace Activities.Web.Core.HostExchangeData;

/// <summary>
/// Asks for the HTML of the frame FrameId.
/// </summary>
internal sealed class GetHtmlFunction(string instanceId, int tabId = 0, int timeoutMs = 0)
    : AbstractFunction(instanceId, tabId, timeoutMs)
{
    public override string Function => "getHtml";
    [JsonProperty("frameId")] public long FrameId { get; set; }
}
