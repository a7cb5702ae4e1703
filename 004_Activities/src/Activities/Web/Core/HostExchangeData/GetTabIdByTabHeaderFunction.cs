/*
 * Host message getTabIdByTabHeader with the header text; ChromeCoreBrowser reads a negative tab id
 * in the answer as not found.
 */
using Newtonsoft.Json;

namespace Activities.Web.Core.HostExchangeData;

internal class GetTabIdByTabHeaderFunction(string pipeName, int tabId = 0, int timeoutMs = 0)
    : AbstractFunction(pipeName, tabId, timeoutMs)
{
    public override string Function => "getTabIdByTabHeader";
    [JsonProperty("tabHeader")] public string TabHeader { get; set; }
}
