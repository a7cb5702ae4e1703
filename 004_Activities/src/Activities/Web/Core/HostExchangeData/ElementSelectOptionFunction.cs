/*
 * Host message element_selectOption, carrying only the frame id and element id; no option value is
 * part of this message.
 */
using Newtonsoft.Json;

namespace Activities.Web.Core.HostExchangeData;

internal class ElementSelectOptionFunction(string instanceId, int tabId = 0, int timeoutMs = 0)
    : AbstractFunction(instanceId, tabId, timeoutMs)
{
    public override string Function => "element_selectOption";
    [JsonProperty("frameId")] public long FrameId { get; set; }
    [JsonProperty("elementId")] public long ElementId { get; set; }
}
