/*
 * Host message getFramesHtml, carrying one frame id under the JSON name frameId besides the base
 * fields.
 */
using Newtonsoft.Json;

namespace Activities.Web.Core.HostExchangeData;

internal sealed class GetFramesHtmlFunction(string pipeName, int tabId = 0, int timeoutMs = 0)
    : AbstractFunction(pipeName, tabId, timeoutMs)
{
    public override string Function => "getFramesHtml";

    [JsonProperty("frameId")] public long FrameId { get; set; }
}
