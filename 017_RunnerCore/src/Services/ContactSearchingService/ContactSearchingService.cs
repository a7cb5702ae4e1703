using Runner.Core.Statuses;
using Runner.Core.ViewModels;
using Runner.Core.ViewModels.Contacts;
using Runner.Core.ViewModels.Contacts.Connections;
using Runner.Core.ViewModels.Contacts.Runner;

namespace Runner.Core.Services.ContactSearchingService;

/// <summary>
/// Finds contacts and chats for the chat commands. It works on a snapshot of the window's lists,
/// which the window refreshes with <see cref="UpdateAllContactsAndChatsInService"/>; commands may
/// read it from another thread.
/// </summary>
public class ContactSearchingService
{
    private readonly object _sync = new();
    private List<ChatViewModel> _chats = new();
    private List<ContactViewModel> _contacts = new();

    /// <summary>Replaces the snapshot of chats and contacts.</summary>
    public void UpdateAllContactsAndChatsInService(IEnumerable<ChatViewModel> chats, IEnumerable<ContactViewModel> contacts)
    {
        List<ChatViewModel> chatList = chats?.ToList() ?? new();
        List<ContactViewModel> contactList = contacts?.ToList() ?? new();
        lock (_sync)
        {
            _chats = chatList;
            _contacts = contactList;
        }
    }

    /// <summary>
    /// The contact a message is about: the one whose display name the message names as a whole
    /// word or words (the longest such name wins; the Runner contact is never named, since its
    /// name starts every action command), else the selected contact.
    /// </summary>
    public ContactViewModel FindTargetContact(string message, ContactViewModel selected)
    {
        if (string.IsNullOrWhiteSpace(message))
        {
            return selected;
        }

        ContactViewModel? named = Contacts
            .Where(x => x is not RunnerContactViewModel && !string.IsNullOrWhiteSpace(x.DisplayName))
            .Where(x => NamesContact(message, x.DisplayName))
            .OrderByDescending(x => x.DisplayName.Length)
            .FirstOrDefault();

        return named ?? selected;
    }

    /// <summary>The first master connection contact that is connected, or null.</summary>
    public MasterConnectionContactViewModel? GetConnectedContact()
        => Contacts.OfType<MasterConnectionContactViewModel>()
                   .FirstOrDefault(x => x.ConnectionStatus == ConnectionStatus.Connected);

    /// <summary>All contacts of the given view model type.</summary>
    public IEnumerable<T> GetAllContacts<T>() => Contacts.OfType<T>().ToList();

    /// <summary>The contact with the given Guid, or null.</summary>
    public ContactViewModel? GetContact(Guid contactGuid)
        => Contacts.FirstOrDefault(x => x.ContactGuid == contactGuid);

    /// <summary>The chat of the contact with the given Guid, or null.</summary>
    public ChatViewModel? GetChat(Guid contactGuid)
    {
        lock (_sync)
        {
            return _chats.FirstOrDefault(x => x.ContactGuid == contactGuid);
        }
    }

    private List<ContactViewModel> Contacts
    {
        get
        {
            lock (_sync)
            {
                return _contacts;
            }
        }
    }

    /// <summary>Whether the name occurs in the message with no letter or digit right before or after it.</summary>
    private static bool NamesContact(string message, string name)
    {
        int index = message.IndexOf(name, StringComparison.InvariantCultureIgnoreCase);
        while (index >= 0)
        {
            int end = index + name.Length;
            bool startsWord = index == 0 || !char.IsLetterOrDigit(message[index - 1]);
            bool endsWord = end >= message.Length || !char.IsLetterOrDigit(message[end]);
            if (startsWord && endsWord)
            {
                return true;
            }

            index = message.IndexOf(name, index + 1, StringComparison.InvariantCultureIgnoreCase);
        }

        return false;
    }
}
