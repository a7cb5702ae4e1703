using Newtonsoft.Json;

namespace Activities.Web.Core.HostExchangeData;

/// <summary>
/// A request to the browser extension: the function to run, the tab it runs in (0 for the active
/// tab) and the time it has, sent as a JSON object with the members of the derived request.
/// </summary>
internal abstract class AbstractFunction(string instanceId, int tabId = 0, int timeoutMs = 0)
{
    [JsonProperty("function")] public abstract string Function { get; }
    [JsonProperty("instanceId")] public string InstanceId { get; } = instanceId;
    [JsonProperty("tabId")] public int TabId { get; } = tabId;
    [JsonProperty("timeoutMs")] public int TimeoutMs { get; } = timeoutMs;

    public string ToJsonString() => JsonConvert.SerializeObject(this);
}
