/*
 * Host message tab_getActiveTabs, carrying nothing beyond the base pipe name, tab id and timeout.
 */
namespace Activities.Web.Core.HostExchangeData;

internal class TabGetActiveTabsFunction(string pipeName, int tabId = 0, int timeoutMs = 0)
    : AbstractFunction(pipeName, tabId, timeoutMs)
{
    public override string Function => "tab_getActiveTabs";
}
