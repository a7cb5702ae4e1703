using ReactiveUI.SourceGenerators;
using Runner.Core.Contacts.Tasks;

namespace Runner.Core.ViewModels.Contacts.Tasks;

/// <summary>
/// A task contact for a project downloaded from a master; shows the master connection and the
/// project's version under its name.
/// </summary>
public partial class MasterTaskContactViewModel : TaskContactViewModel
{
    public MasterTaskContactViewModel(MasterTaskContact contact)
        : base(contact)
    {
        UpdateStoredConnectionName();
        UpdateAdditionalInfo();
    }

    public new MasterTaskContact Contact => (MasterTaskContact)base.Contact;

    /// <summary>The name of the master connection the project came through.</summary>
    [Reactive]
    public partial string StoredConnectionName { get; private set; }

    /// <summary>The line under the name: the master project's name and version.</summary>
    [Reactive]
    public partial string AdditionalInfo { get; private set; }

    /// <summary>Reads the project's name and version from the model again.</summary>
    public void UpdateAdditionalInfo()
    {
        string projectName = Contact.StoredMasterProjectName;
        AdditionalInfo = string.IsNullOrWhiteSpace(Contact.Version)
            ? projectName
            : string.IsNullOrWhiteSpace(projectName) ? $"v{Contact.Version}" : $"{projectName} v{Contact.Version}";
    }

    /// <summary>Reads the master connection's name from the model again.</summary>
    public void UpdateStoredConnectionName()
    {
        StoredConnectionName = Contact.StoredMasterConnectionName;
    }
}
