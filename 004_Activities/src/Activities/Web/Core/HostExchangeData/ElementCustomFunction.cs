/*
 * Host message element_custom_function, carrying the ElementFunction text for the element
 * addressed by frame id and element id. Its explicit constructor passes instance id, tab id and
 * timeout on to AbstractFunction unchanged.
 */
using Newtonsoft.Json;

namespace Activities.Web.Core.HostExchangeData;

internal class ElementCustomFunction : AbstractFunction
{
    public ElementCustomFunction(string instanceId, int tabId = 0, int timeoutMs = 0) 
        : base(instanceId, tabId, timeoutMs)
    {
        
    }

    public override string Function => "element_custom_function";
    [JsonProperty("frameId")] public long FrameId { get; set; }
    [JsonProperty("elementId")] public long ElementId { get; set; }
    [JsonProperty("elementFunction")] public string ElementFunction { get; set; }
}
