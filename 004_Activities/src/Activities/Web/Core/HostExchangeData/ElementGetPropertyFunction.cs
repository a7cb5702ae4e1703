/*
 * Host message element_getProperty, sending propertyName together with the frame id and element id
 * that address the element within its tab.
 */
using Newtonsoft.Json;

namespace Activities.Web.Core.HostExchangeData;

internal class ElementGetPropertyFunction(string instanceId, int tabId = 0, int timeoutMs = 0)
    : AbstractFunction(instanceId, tabId, timeoutMs)
{
    public override string Function => "element_getProperty";
    [JsonProperty("frameId")] public long FrameId { get; set; }
    [JsonProperty("elementId")] public long ElementId { get; set; }
    [JsonProperty("propertyName")] public string PropertyName { get; set; }
}
