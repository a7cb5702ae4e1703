/*
 * Host message element_highlight for the element addressed by frame id and element id, with
 * DurationMs sent under the JSON name duration_ms.
 */
using Newtonsoft.Json;

namespace Activities.Web.Core.HostExchangeData;

internal class ElementHighlightFunction(string instanceId, int tabId = 0, int timeoutMs = 0)
    : AbstractFunction(instanceId, tabId, timeoutMs)
{
    public override string Function => "element_highlight";
    [JsonProperty("frameId")] public long FrameId { get; set; }
    [JsonProperty("elementId")] public long ElementId { get; set; }
    [JsonProperty("duration_ms")] public int DurationMs { get; set; }
}
