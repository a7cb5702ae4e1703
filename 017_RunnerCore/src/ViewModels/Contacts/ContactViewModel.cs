using System.ComponentModel;
using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Runner.Core.Contacts;
using Runner.Core.Contacts.Visual;
using Runner.Core.Converters;
using Runner.Core.Models;
using Runner.Core.Util;
using Runner.Core.ViewModels.Parameters;
using Splat;

namespace Runner.Core.ViewModels.Contacts;

/// <summary>
/// An entry of the contact list: the contact model, its name and icon, and the commands of its
/// context menu. The name follows the model's <see cref="ContactDisplayStyle"/>.
/// </summary>
public abstract partial class ContactViewModel : ViewModelBase
{
    private ContactDisplayStyle? _followedStyle;
    private byte[] _contactIcon = [];

    protected ContactViewModel(IContact contact)
    {
        ArgumentNullException.ThrowIfNull(contact);

        Contact = contact;
        IsVisible = true;
        // Its icon from the start; the window sets it anew where the style may have changed.
        _contactIcon = contact.DisplayStyle is { } style ? IconHelper.GetIcon(style) : [];

        FollowDisplayStyle();
        if (contact is INotifyPropertyChanged notifyingContact)
        {
            notifyingContact.PropertyChanged += OnContactPropertyChanged;
        }

        ShowPropertiesWindowCommand = ReactiveCommand.CreateFromTask(ShowPropertiesWindowAsync);
    }

    /// <summary>
    /// Asks the view to show the parameters window for the view model given, and completes when
    /// the window is closed. Shared by all contacts; the main window registers its handler.
    /// </summary>
    public static Interaction<ParametersViewModel, Unit> ShowParametersWindowInteraction { get; } = new();

    public IContact Contact { get; }

    public Guid ContactGuid => Contact.Guid;

    /// <summary>Same as <see cref="ContactGuid"/>.</summary>
    public Guid Guid => Contact.Guid;

    /// <summary>The contact's name as its display style holds it now.</summary>
    public string DisplayName => Contact.DisplayStyle?.DisplayName ?? string.Empty;

    /// <summary>The icon image (PNG bytes). Setting it also picks up a replaced display style.</summary>
    public byte[] ContactIcon
    {
        get => _contactIcon;
        set
        {
            this.RaiseAndSetIfChanged(ref _contactIcon, value ?? []);
            FollowDisplayStyle();
        }
    }

    /// <summary>Whether the contact passes the search filter of the list.</summary>
    [Reactive]
    public partial bool IsVisible { get; set; }

    /// <summary>Whether a robot of this contact waits for a typed answer (InputBox).</summary>
    [Reactive]
    public partial bool IsChatVisible { get; set; }

    /// <summary>Whether a robot of this contact waits for the "continue" button (MessageBox).</summary>
    [Reactive]
    public partial bool IsVisibleMessageBoxButton { get; set; }

    /// <summary>The unread counter the contact shares with its chat, which its row shows.</summary>
    [Reactive]
    public partial BindModel? UnreadBind { get; set; }

    /// <summary>Whether the project of the contact has parameters, so its parameters window can open.</summary>
    [Reactive]
    public partial bool HasParameters { get; set; }

    /// <summary>Whether the project's parameters could not be read.</summary>
    [Reactive]
    public partial bool HasErrorParameters { get; set; }

    /// <summary>The project file the contact stands for; null for contacts without one.</summary>
    public virtual string? ContactFile => null;

    /// <summary>Whether the contact was made from a file of the user's (so the same file cannot be added twice).</summary>
    public virtual bool IsOutputContact => false;

    /// <summary>Opens the parameters window of the contact's project; does nothing without parameters.</summary>
    public ReactiveCommand<Unit, Unit> ShowPropertiesWindowCommand { get; }

    /// <summary>Removes the contact; takes its display name, answers whether it is still there.</summary>
    [Reactive]
    public partial ReactiveCommand<string, bool>? RemoveContactCommand { get; protected set; }

    /// <summary>Opens the contact's edit dialog; takes the contact view model.</summary>
    [Reactive]
    public partial ReactiveCommand<ContactViewModel, Unit>? EditContactCommand { get; protected set; }

    /// <summary>Clears the contact's chat history; takes its display name.</summary>
    [Reactive]
    public partial ReactiveCommand<string, Unit>? ClearChatHistoryCommand { get; protected set; }

    /// <summary>Opens the folder of the contact's history.</summary>
    [Reactive]
    public partial ReactiveCommand<Unit, Unit>? OpenHistoryFolderCommand { get; protected set; }

    /// <summary>The contact's place in the list (higher first).</summary>
    public SortPriority GetSortPriority() => SortPriorityConverter.GetSortPriority(this);

    /// <summary>Gives the contact the commands of its context menu.</summary>
    public void SetCommands(ReactiveCommand<string, bool> removeContactCommand,
                            ReactiveCommand<ContactViewModel, Unit> editContactCommand,
                            ReactiveCommand<string, Unit> clearChatHistory,
                            ReactiveCommand<Unit, Unit> openHistoryFolder)
    {
        RemoveContactCommand = removeContactCommand;
        EditContactCommand = editContactCommand;
        ClearChatHistoryCommand = clearChatHistory;
        OpenHistoryFolderCommand = openHistoryFolder;
    }

    public override string ToString() => DisplayName;

    /// <summary>Tells views that the name may have changed.</summary>
    protected void RaiseDisplayNameChanged() => this.RaisePropertyChanged(nameof(DisplayName));

    /// <summary>Called when a property of a notifying contact model changed.</summary>
    protected virtual void OnContactPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName is nameof(IContact.DisplayStyle) or null or "")
        {
            FollowDisplayStyle();
        }
    }

    /// <summary>Listens to the contact's current display style, dropping a replaced one.</summary>
    private void FollowDisplayStyle()
    {
        ContactDisplayStyle? style = Contact.DisplayStyle;
        if (ReferenceEquals(style, _followedStyle))
        {
            return;
        }

        if (_followedStyle is not null)
        {
            _followedStyle.PropertyChanged -= OnDisplayStylePropertyChanged;
        }

        _followedStyle = style;
        if (style is not null)
        {
            style.PropertyChanged += OnDisplayStylePropertyChanged;
        }

        RaiseDisplayNameChanged();
    }

    private void OnDisplayStylePropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName is nameof(ContactDisplayStyle.DisplayName) or null or "")
        {
            RaiseDisplayNameChanged();
        }
    }

    /// <summary>Loads the project's parameters into the shared parameters view model and shows its window.</summary>
    private async Task ShowPropertiesWindowAsync()
    {
        if (!HasParameters)
        {
            return;
        }

        ParametersViewModel? parametersViewModel = Locator.Current.GetService<ParametersViewModel>();
        if (parametersViewModel is null)
        {
            return;
        }

        await parametersViewModel.UpdateParametersAsync(Contact, false);
        HasErrorParameters = parametersViewModel.HasError;
        await ShowParametersWindowInteraction.Handle(parametersViewModel);
        HasErrorParameters = parametersViewModel.HasError;
    }
}
