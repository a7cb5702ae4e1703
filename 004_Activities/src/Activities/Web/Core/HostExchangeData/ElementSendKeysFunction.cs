/*
 * Host message element_sendKeys, sending Text under the JSON name text to the element addressed by
 * frame id and element id.
 */
using Newtonsoft.Json;

namespace Activities.Web.Core.HostExchangeData;

internal class ElementSendKeysFunction(string instanceId, int tabId = 0, int timeoutMs = 0)
    : AbstractFunction(instanceId, tabId, timeoutMs)
{
    public override string Function => "element_sendKeys";
    [JsonProperty("frameId")] public long FrameId { get; set; }
    [JsonProperty("elementId")] public long ElementId { get; set; }
    [JsonProperty("text")] public string Text { get; set; }
}
