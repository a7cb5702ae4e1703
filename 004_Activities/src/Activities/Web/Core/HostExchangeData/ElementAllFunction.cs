/*
 * Host message element_all for one element, addressed by frame id and element id under the JSON
 * names Newtonsoft.Json writes.
 */
using Newtonsoft.Json;

namespace Activities.Web.Core.HostExchangeData;

internal class ElementAllFunction(string instanceId, int tabId = 0, int timeoutMs = 0)
    : AbstractFunction(instanceId, tabId, timeoutMs)
{
    public override string Function => "element_all";
    [JsonProperty("frameId")] public long FrameId { get; set; }
    [JsonProperty("elementId")] public long ElementId { get; set; }
}
