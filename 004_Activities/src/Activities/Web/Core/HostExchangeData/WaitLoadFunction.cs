using Newtonsoft.Json;

namespace Activities.Web.Core.HostExchangeData;

/// <summary>
/// Waits until the frame FrameId has loaded.
/// </summary>
internal sealed class WaitLoadFunction(string instanceId, int tabId = 0, int timeout_ms = 0)
    : AbstractFunction(instanceId, tabId, timeout_ms)
{
    public override string Function => "waitLoad";
    [JsonProperty("frameId")] public long FrameId { get; set; }
}
