using Runner.Core.Contacts;

namespace Runner.Core.ViewModels.Contacts.Impacts;

/// <summary>
/// A contact for a remote task run on a server (a task impact).
/// </summary>
public abstract class ImpactContactViewModel : ContactViewModel
{
    protected ImpactContactViewModel(IImpactContact contact)
        : base(contact)
    {
    }
}
