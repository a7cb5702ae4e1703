using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Runner.Core.Contacts.Connections;
using Runner.Core.Statuses;

namespace Runner.Core.ViewModels.Contacts.Connections;

/// <summary>
/// A connection contact in the list. The connect, disconnect and load-tasks commands are
/// available by its <see cref="ConnectionStatus"/>, which the chat commands set.
/// </summary>
public abstract partial class ConnectionContactViewModel : ContactViewModel
{
    private readonly ObservableAsPropertyHelper<bool> _canConnect;
    private readonly ObservableAsPropertyHelper<bool> _canDisconnect;
    private readonly ObservableAsPropertyHelper<bool> _canLoadTasks;

    protected ConnectionContactViewModel(MasterConnectionContact contact)
        : base(contact)
    {
        ConnectionStatus = ConnectionStatus.NotLogged;

        IObservable<ConnectionStatus> status = this.WhenAnyValue(x => x.ConnectionStatus);
        _canConnect = status.Select(x => x is ConnectionStatus.NotLogged)
                            .ToProperty(this, x => x.CanConnect, initialValue: true);
        _canDisconnect = status.Select(x => x is ConnectionStatus.Connected)
                               .ToProperty(this, x => x.CanDisconnect, initialValue: false);
        _canLoadTasks = status.Select(x => x is ConnectionStatus.Connected)
                              .ToProperty(this, x => x.CanLoadTasks, initialValue: false);
    }

    /// <summary>The connection model (address, login, encrypted password).</summary>
    public new MasterConnectionContact Contact => (MasterConnectionContact)base.Contact;

    /// <summary>
    /// The state of the link: NotLogged when idle, Connecting and Disconnecting while those run,
    /// Establishing while the master's tasks are matched, Connected when the session is open.
    /// </summary>
    [Reactive]
    public partial ConnectionStatus ConnectionStatus { get; set; }

    /// <summary>Whether a connection can be started (the contact is idle).</summary>
    public bool CanConnect => _canConnect.Value;

    /// <summary>Whether the contact is connected, so it can be disconnected.</summary>
    public bool CanDisconnect => _canDisconnect.Value;

    /// <summary>Whether the contact is connected, so the master's tasks can be loaded.</summary>
    public bool CanLoadTasks => _canLoadTasks.Value;
}
