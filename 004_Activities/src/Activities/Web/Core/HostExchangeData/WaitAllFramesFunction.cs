using Newtonsoft.Json;

namespace Activities.Web.Core.HostExchangeData;

/// <summary>
/// Waits up to WaitTimeout milliseconds until every frame of the tab has loaded.
/// </summary>
internal sealed class WaitAllFramesFunction(string instanceId, int tabId = 0, int timeoutMs = 0)
    : AbstractFunction(instanceId, tabId, timeoutMs)
{
    public override string Function => "waitAllFrames";
    [JsonProperty("waitTimeout")] public int WaitTimeout { get; set; }
}
