using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Runner.Core.Contacts.Custom;
using Runner.Core.ViewModels.Contacts.Tasks;

namespace Runner.Core.ViewModels.Contacts.Custom;

/// <summary>
/// A plug-in contact. The user talks to it in its chat; while it answers
/// (<see cref="IsExecuting"/>) no further message can be sent to it.
/// </summary>
public partial class CustomContactViewModel : ContactViewModel, IDisposable
{
    private readonly IDisposable? _environmentSubscription;

    /// <summary>
    /// Prepares the contact with its stored init data and hands it the Runner's state now and on
    /// every <see cref="CustomContactEnvironmentData"/> sent on the message bus.
    /// </summary>
    public CustomContactViewModel(CustomContact contact, CustomContactInitData initData, IMessageBus messageBus)
        : base(contact)
    {
        ArgumentNullException.ThrowIfNull(initData);
        ArgumentNullException.ThrowIfNull(messageBus);

        contact.SetInitData(initData);
        contact.Init();
        contact.BuildPaths();
        contact.FillEnvironmentData(this, CustomContactEnvironmentData.GetInstance());

        _environmentSubscription = messageBus.Listen<CustomContactEnvironmentData>()
                                             .Subscribe(data => contact.FillEnvironmentData(this, data));
        RaiseDisplayNameChanged();
    }

    /// <summary>For a contact already prepared: takes the commands of its context menu.</summary>
    public CustomContactViewModel(CustomContact contact,
                                  ReactiveCommand<string, Unit> clearChatHistoryCommand,
                                  ReactiveCommand<TaskContactViewModel, Unit> moveWithPriorityCommand,
                                  ReactiveCommand<Unit, Unit> openHistoryFolderCommand)
        : base(contact)
    {
        ClearChatHistoryCommand = clearChatHistoryCommand;
        MoveWithPriorityCommand = moveWithPriorityCommand;
        OpenHistoryFolderCommand = openHistoryFolderCommand;
    }

    public new CustomContact Contact => (CustomContact)base.Contact;

    /// <summary>Whether the contact is answering a message now.</summary>
    [Reactive]
    public partial bool IsExecuting { get; set; }

    /// <summary>The contact's description, shown under its name.</summary>
    public string? Description => Contact.Description;

    /// <summary>The text shown when the contact is selected.</summary>
    public string? SelectedContactRepresentation => Contact.SelectedContactRepresentation;

    /// <summary>The window's command that moves task contacts up in their group, as it was given.</summary>
    public ReactiveCommand<TaskContactViewModel, Unit>? MoveWithPriorityCommand { get; }

    /// <summary>Stops listening to the message bus.</summary>
    public void Dispose()
    {
        _environmentSubscription?.Dispose();
        GC.SuppressFinalize(this);
    }
}
