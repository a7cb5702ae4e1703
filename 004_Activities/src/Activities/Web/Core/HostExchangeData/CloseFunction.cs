/*
 * A host message naming the "close" function, addressed by instance id, tab id and timeout.
 */
namespace Activities.Web.Core.HostExchangeData;

/// <summary>
/// Closes the tab.
/// </summary>
internal sealed class CloseFunction(string instanceId, int tabId = 0, int timeoutMs = 0)
    : AbstractFunction(instanceId, tabId, timeoutMs)
{
    public override string Function => "close";
}
