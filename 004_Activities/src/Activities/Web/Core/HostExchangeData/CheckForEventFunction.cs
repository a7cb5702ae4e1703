using Newtonsoft.Json;

namespace Activities.Web.Core.HostExchangeData;

/// <summary>
/// Asks for the next click or key the user made; the reply message is empty when there is none.
/// </summary>
internal sealed class CheckForEventFunction(string instanceId, int tabId = 0, int timeoutMs = 0)
    : AbstractFunction(instanceId, tabId, timeoutMs)
{
    public override string Function => "checkForEvent";
    [JsonProperty("lCtrlPressed")] public bool LCtrlPressed { get; set; }
}
