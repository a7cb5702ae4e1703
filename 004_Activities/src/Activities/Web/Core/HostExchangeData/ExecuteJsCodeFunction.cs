using Newtonsoft.Json;

namespace Activities.Web.Core.HostExchangeData;

/// <summary>
/// Runs the script JsCode in the frame FrameId and answers with its result as text.
/// </summary>
internal sealed class ExecuteJsCodeFunction(string instanceId, int tabId = 0, int timeoutMs = 0)
    : AbstractFunction(instanceId, tabId, timeoutMs)
{
    public override string Function => "executeJsCode";
    [JsonProperty("frameId")] public long FrameId { get; set; }
    [JsonProperty("jsCode")] public string JsCode { get; set; } = string.Empty;
}
