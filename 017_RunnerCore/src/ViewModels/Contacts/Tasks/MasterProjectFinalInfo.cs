using Runner.Core.Contacts.Tasks;

namespace Runner.Core.ViewModels.Contacts.Tasks;

/// <summary>
/// One task of the master projects window's result: the master task contact and whether the
/// window made or updated it.
/// </summary>
public class MasterProjectFinalInfo
{
    public MasterProjectFinalInfo(MasterTaskContact masterTaskContact, bool edited)
    {
        MasterTaskContact = masterTaskContact;
        Edited = edited;
    }

    public MasterTaskContact MasterTaskContact { get; set; }

    /// <summary>Whether the contact was made or got a new project version in the window.</summary>
    public bool Edited { get; set; }
}
