/*
 * Host message getTabIdByTabUrl with the URL and an exactMatch flag; ChromeCoreBrowser treats a
 * negative answer as no matching tab and throws.
 */
using Newtonsoft.Json;

namespace Activities.Web.Core.HostExchangeData;

internal sealed class GetTabIdByTabUrlFunction(string pipeName, int tabId = 0, int timeoutMs = 0)
    : AbstractFunction(pipeName, tabId, timeoutMs)
{
    public override string Function => "getTabIdByTabUrl";
    [JsonProperty("tabUrl")] public string TabUrl { get; set; }
    [JsonProperty("exactMatch")] public bool ExactMatch { get; set; }
}
