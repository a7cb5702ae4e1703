namespace Activities.Web.Core.HostExchangeData;

/// <summary>
/// Goes one page back in the tab's history.
/// </summary>
internal sealed class GoBackFunction(string instanceId, int tabId = 0, int timeoutMs = 0)
    : AbstractFunction(instanceId, tabId, timeoutMs)
{
    public override string Function => "goBack";
}
