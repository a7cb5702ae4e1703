namespace Activities.Web.Core.HostExchangeData;

/// <summary>
/// Asks for the active tab; the reply carries its id as "tabId".
/// </summary>
internal sealed class GetActiveInfoFunction(string instanceId, int tabId = 0, int timeoutMs = 0)
    : AbstractFunction(instanceId, tabId, timeoutMs)
{
    public override string Function => "getActiveInfo";
}
