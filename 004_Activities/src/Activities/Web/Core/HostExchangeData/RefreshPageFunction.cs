namespace Activities.Web.Core.HostExchangeData;

/// <summary>
/// Loads the tab's page again.
/// </summary>
internal sealed class RefreshPageFunction(string instanceId, int tabId = 0, int timeoutMs = 0)
    : AbstractFunction(instanceId, tabId, timeoutMs)
{
    public override string Function => "refreshPage";
}
