namespace Activities.Web.Core.HostExchangeData;

/// <summary>
/// Asks for the address of the tab's page.
/// </summary>
internal sealed class GetUrlFunction(string instanceId, int tabId = 0, int timeoutMs = 0)
    : AbstractFunction(instanceId, tabId, timeoutMs)
{
    public override string Function => "getUrl";
}
