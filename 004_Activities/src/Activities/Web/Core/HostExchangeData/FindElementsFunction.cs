/*
 * Host messages for finding one element or all matches by path and search mode. The in-page search
 * time, timeout_ms, is separate from the base timeout for the whole exchange. ChromeCoreBrowser
 * sets the base to the search time plus 1000 ms for one element, and to 15000 ms plus the caller's
 * timeout, against a 7500 ms search, for all.
 */
using Newtonsoft.Json;

namespace Activities.Web.Core.HostExchangeData;

internal class FindElementFunction(string pipeName, int tabId = 0, int timeoutMs = 0)
    : AbstractFunction(pipeName, tabId, timeoutMs)
{
    public override string Function => "findElement";
    [JsonProperty("path")] public string Path { get; set; }
    [JsonProperty("searchBy")] public string SearchBy { get; set; }
    [JsonProperty("timeout_ms")] public int SearchTimeout { get; set; }
}

internal class FindElementsFunction(string pipeName, int tabId = 0, int timeoutMs = 0)
    : AbstractFunction(pipeName, tabId, timeoutMs)
{
    public override string Function => "findElements";
    [JsonProperty("path")] public string Path { get; set; }
    [JsonProperty("searchBy")] public string SearchBy { get; set; }
    [JsonProperty("timeout_ms")] public int SearchTimeout { get; set; }
}
