using Runner.Core.Contacts.Tasks;

namespace Runner.Core.ViewModels.Contacts.Tasks;

/// <summary>
/// A task contact for a project on this computer.
/// </summary>
public class LocalTaskContactViewModel : TaskContactViewModel
{
    public LocalTaskContactViewModel(LocalTaskContact contact)
        : base(contact)
    {
    }

    public new LocalTaskContact Contact => (LocalTaskContact)base.Contact;

    /// <summary>Made from the user's project file, which therefore cannot be added again.</summary>
    public override bool IsOutputContact => true;
}
