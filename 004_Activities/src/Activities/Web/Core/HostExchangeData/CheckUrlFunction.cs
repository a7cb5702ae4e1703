namespace Activities.Web.Core.HostExchangeData;

/// <summary>
/// Asks whether the tab has finished going back or forward.
/// </summary>
internal sealed class CheckUrlFunction(string instanceId, int tabId = 0, int timeoutMs = 0)
    : AbstractFunction(instanceId, tabId, timeoutMs)
{
    public override string Function => "checkUrl";
}
