using Newtonsoft.Json;

namespace Activities.Web.Core.HostExchangeData;

/// <summary>
/// Stops catching the user's clicks and keys.
/// </summary>
internal sealed class StopEventCatcherFunction(string instanceId, int tabId = 0, int timeoutMs = 0)
    : AbstractFunction(instanceId, tabId, timeoutMs)
{
    public override string Function => "stopEventCatcher";
    [JsonProperty("calledFromRecorder")] public bool CalledFromRecorder { get; set; }
}
