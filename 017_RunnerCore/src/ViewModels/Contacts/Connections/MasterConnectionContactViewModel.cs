using Runner.Core.Contacts.Connections;

namespace Runner.Core.ViewModels.Contacts.Connections;

/// <summary>
/// A master connection contact; shows the login and address under its name.
/// </summary>
public class MasterConnectionContactViewModel : ConnectionContactViewModel
{
    public MasterConnectionContactViewModel(MasterConnectionContact contact)
        : base(contact)
    {
    }

    /// <summary>The line under the name: "login@address".</summary>
    public string AdditionalInfo => string.IsNullOrWhiteSpace(Contact.Login)
        ? Contact.Address
        : $"{Contact.Login}@{Contact.Address}";
}
