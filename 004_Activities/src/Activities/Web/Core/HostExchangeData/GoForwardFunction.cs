namespace Activities.Web.Core.HostExchangeData;

/// <summary>
/// Goes one page forward in the tab's history.
/// </summary>
internal sealed class GoForwardFunction(string instanceId, int tabId = 0, int timeoutMs = 0)
    : AbstractFunction(instanceId, tabId, timeoutMs)
{
    public override string Function => "goForward";
}
