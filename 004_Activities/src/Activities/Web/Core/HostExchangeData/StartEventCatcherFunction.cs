using Newtonsoft.Json;

namespace Activities.Web.Core.HostExchangeData;

/// <summary>
/// Starts catching the user's clicks and keys on the pages, for the recorder or the picker.
/// </summary>
internal sealed class StartEventCatcherFunction(string instanceId, int tabId = 0, int timeoutMs = 0)
    : AbstractFunction(instanceId, tabId, timeoutMs)
{
    public override string Function => "startEventCatcher";
    [JsonProperty("calledFromRecorder")] public bool CalledFromRecorder { get; set; }
}
