/*
 * Host message tab_createTab, carrying only the base pipe name, tab id and timeout.
 */
namespace Activities.Web.Core.HostExchangeData;

internal class CreateTabFunction(string pipeName, int tabId = 0, int timeoutMs = 0) :
    AbstractFunction(pipeName, tabId, timeoutMs)
{
    public override string Function => "tab_createTab";
}
