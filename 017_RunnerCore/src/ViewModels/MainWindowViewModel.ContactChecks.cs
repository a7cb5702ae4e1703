using Runner.Core.Contacts;
using Runner.Core.Contacts.Tasks;
using Runner.Core.Statuses;
using Runner.Core.ViewModels.Contacts;
using Runner.Core.ViewModels.Contacts.Connections;
using Runner.Core.ViewModels.Contacts.Tasks;

namespace Runner.Core.ViewModels;

/// <summary>The members the other parts call that none of them declares.</summary>
public partial class MainWindowViewModel
{
    private bool RunnerContactHasTaskContacts() => Contacts.Any(x => x is TaskContactViewModel);

    private bool RunnerContactHasConnectionContacts() => Contacts.Any(x => x is ConnectionContactViewModel);

    private bool RunnerContactHasNoConnections() => !Contacts.OfType<ConnectionContactViewModel>().Any(x => x.ConnectionStatus == ConnectionStatus.Connected);

    /// <summary>A master task contact of the connection the master projects are picked from.</summary>
    private bool IsContactPersonalTaskWithSelectedConnection(IContact contact)
        => contact is MasterTaskContact task
           && _contactSearchingService.GetConnectedContact() is { } connection
           && task.MasterConnectionContactGuid == connection.Contact.Guid;
}
