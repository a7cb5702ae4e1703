/*
 * Host message element_getText for one element, addressed by frame id and element id under the
 * JSON names frameId and elementId.
 */
using Newtonsoft.Json;

namespace Activities.Web.Core.HostExchangeData;

internal class ElementGetTextFunction(string instanceId, int tabId = 0, int timeoutMs = 0)
    : AbstractFunction(instanceId, tabId, timeoutMs)
{
    public override string Function => "element_getText";
    [JsonProperty("frameId")] public long FrameId { get; set; }
    [JsonProperty("elementId")] public long ElementId { get; set; }
}
