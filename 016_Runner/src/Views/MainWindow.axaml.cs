/*
 * Code-behind of the Runner's main window. The constructor wires handlers that live as long as the
 * window: drag and drop, keys in the message box, button clicks inside the message list and the
 * contact list's context request. On each activation it binds the contact list, the chat pane and
 * the commands panel to the view model and registers the interaction handlers. All of these
 * subscriptions are released when the activation ends, and so is the shown chat. The shown chat is
 * kept in _shownChat so the window can follow its message collection and scroll to new messages.
 * Sending, file picking and dropping run the view model's reactive commands and log failures with
 * Trace instead of letting them escape from UI events.
 */
using System.Collections.Specialized;
using System.Diagnostics;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using Avalonia.ReactiveUI;
using Avalonia.Threading;
using ReactiveUI;
using Runner.Core.ViewModels;
using Runner.Core.ViewModels.Contacts;
using Runner.Core.ViewModels.Contacts.Connections;
using Runner.Core.ViewModels.Contacts.Impacts;
using Runner.Core.ViewModels.Contacts.Tasks;
using Runner.Core.ViewModels.Messages;
using UiText = Runner.LocalizationUI.Resources;

namespace Runner.Views;

/// <summary>
/// The Runner's window, laid out like a messenger: contacts on the left, the selected contact's
/// chat on the right. Bindings and the handlers of the view model's interactions are set up while
/// the window is active (<see cref="ViewForMixins.WhenActivated(IActivatableView, Action{CompositeDisposable})"/>).
/// </summary>
public partial class MainWindow : ReactiveWindow<MainWindowViewModel>
{
    /// <summary>
    /// The chat whose Messages collection is currently subscribed. Only ShowChat changes it, so at
    /// most one collection is listened to at a time.
    /// </summary>
    private ChatViewModel? _shownChat;

    public MainWindow()
    {
        // The named controls exist only after this call, so the handler wiring below must follow
        // it.
        InitializeComponent();

        // Added on the window itself, so a drop on any child control reaches these handlers as the
        // events bubble up.
        AddHandler(DragDrop.DragOverEvent, OnDragOver);
        AddHandler(DragDrop.DropEvent, OnDrop);
        // Tunnel: the text box would take Enter, Up and Down for itself.
        chatMessageBox.AddHandler(KeyDownEvent, OnChatMessageKeyDown, RoutingStrategies.Tunnel);
        // One bubbling handler serves every button inside the message templates, and
        // OnMessageButtonClick tells them apart by style class.
        messagesList.AddHandler(Button.ClickEvent, OnMessageButtonClick);
        contactsList.ContextRequested += OnContactContextRequested;
        // These handlers are attached once and outlive activations, so each one checks ViewModel
        // itself.
        sendButton.Click += async (_, _) => await SendChatMessageAsync();
        chooseFileButton.Click += async (_, _) => await ChooseFileForChatAsync();
        commandsToggleButton.Click += (_, _) => ToggleCommandsPanel();

        this.WhenActivated(disposables =>
        {
            BindContacts(disposables);
            BindChat(disposables);
            BindCommandsPanel(disposables);
            RegisterInteractionHandlers(disposables);
            // Runs when the activation ends. It detaches the chat's CollectionChanged handler and
            // empties the list, so an inactive window keeps no reference to the chat.
            Disposable.Create(() => ShowChat(null)).DisposeWith(disposables);
        });
    }

    private void BindContacts(CompositeDisposable disposables)
    {
        this.OneWayBind(ViewModel, vm => vm.Contacts, v => v.contactsList.ItemsSource)
            .DisposeWith(disposables);
        // Selection both ways. The list gets the view model's choice after the contact changes
        // queued before it (the view model fills the list on the UI thread), and only a contact
        // goes back: a list left without selection (a removed item) doesn't clear the view
        // model's. The view model's setter is private; BindTo sets it through reflection.
        this.WhenAnyValue(v => v.ViewModel!.SelectedContactViewModel)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(contact => contactsList.SelectedItem = contact)
            .DisposeWith(disposables);
        // The Where drops the contact that has just come from the view model, so a selection made
        // on one side does not echo back to it.
        this.WhenAnyValue(v => v.contactsList.SelectedItem)
            .Select(item => item as ContactViewModel)
            .WhereNotNull()
            .Where(contact => !ReferenceEquals(contact, ViewModel?.SelectedContactViewModel))
            .BindTo(ViewModel, vm => vm.SelectedContactViewModel)
            .DisposeWith(disposables);
        // Two-way, so a change to the search string in the view model also shows in the box.
        this.Bind(ViewModel, vm => vm.ContactsSearchString, v => v.searchBox.Text)
            .DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.ClearSearchCommand, v => v.clearSearchButton)
            .DisposeWith(disposables);

        this.BindCommand(ViewModel, vm => vm.AddLocalProjectReactiveCommand, v => v.addLocalProjectButton)
            .DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.AddEvvivioMasterConnectionReactiveCommand, v => v.addMasterConnectionButton)
            .DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.OpenEvvivioMasterProjectsWindowReactiveCommand, v => v.masterProjectsButton)
            .DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.OpenSettingsReactiveCommand, v => v.settingsButton)
            .DisposeWith(disposables);
        // The third expression passes the current value of that view-model property as the
        // command's parameter.
        this.BindCommand(ViewModel, vm => vm.LoadTasksFromAnyAvailableMasterReactiveCommand, v => v.loadTasksFromMasterButton,
                vm => vm.DefaultLoadTasksFromAnyAvailableMasterArgs)
            .DisposeWith(disposables);
    }

    private void BindChat(CompositeDisposable disposables)
    {
        // Bound through SelectedContactViewModel, so the title follows a new selection as well as
        // a change of the same contact's name.
        this.OneWayBind(ViewModel, vm => vm.SelectedContactViewModel.DisplayName, v => v.chatTitle.Text)
            .DisposeWith(disposables);
        // The icon arrives as bytes and is turned into a bitmap on every change.
        this.OneWayBind(ViewModel, vm => vm.SelectedContactViewModel.ContactIcon, v => v.chatIcon.Source,
                bytes => ImageBytes.ToBitmap(bytes))
            .DisposeWith(disposables);

        // ObserveOn runs ShowChat on the UI thread, where it sets the list's items.
        this.WhenAnyValue(v => v.ViewModel!.ActiveChatViewModel)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(ShowChat)
            .DisposeWith(disposables);
        this.OneWayBind(ViewModel, vm => vm.ActiveChatViewModel.CanLoadMoreHistory, v => v.loadEarlierButton.IsVisible)
            .DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.LoadPartialHistoryReactiveCommand, v => v.loadEarlierButton)
            .DisposeWith(disposables);

        // Two-way: typed text reaches ChatMessage, and changes to ChatMessage in the view model
        // appear in the box.
        this.Bind(ViewModel, vm => vm.ChatMessage, v => v.chatMessageBox.Text)
            .DisposeWith(disposables);
        // SendChatMessageAsync also reads IsEnabled, so Enter follows the same rule as the button.
        this.OneWayBind(ViewModel, vm => vm.IsSendMessageButtonEnabled, v => v.sendButton.IsEnabled)
            .DisposeWith(disposables);
        // The robot's InputBox step can ask for a file: then the file button fills in a path.
        this.OneWayBind(ViewModel, vm => vm.IsChatVisible, v => v.chooseFileButton.IsVisible)
            .DisposeWith(disposables);

        this.OneWayBind(ViewModel, vm => vm.IsVisibleMessageBoxButton, v => v.messageBoxButton.IsVisible)
            .DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.MessageBoxReactiveCommand, v => v.messageBoxButton)
            .DisposeWith(disposables);
    }

    private void BindCommandsPanel(CompositeDisposable disposables)
    {
        this.OneWayBind(ViewModel, vm => vm.IsVisibleCommandsPanel, v => v.commandsPanel.IsVisible)
            .DisposeWith(disposables);
        // A separate subscription, so the toggle's caption follows the panel state however that
        // state changes.
        this.WhenAnyValue(v => v.ViewModel!.IsVisibleCommandsPanel)
            .Subscribe(SetCommandsToggleText)
            .DisposeWith(disposables);

        // Each kind of contact shows its own commands; whether one can run now is the command's
        // own CanExecute. Their arguments (Default*Args) are made for the selected contact by
        // the view model's BuildCommandsArgs, which nothing else calls.
        this.WhenAnyValue(v => v.ViewModel!.SelectedContactViewModel)
            .Subscribe(contact =>
            {
                // Runs on every change of selection, including to null, which BuildCommandsArgs
                // ignores.
                BuildCommandsArgs(contact);
                var isTask = contact is TaskContactViewModel;
                var isConnection = contact is ConnectionContactViewModel;
                var isImpact = contact is MasterTaskImpactContactViewModel;
                // A contact of none of the three kinds hides every command button.
                startTaskButton.IsVisible = stopTaskButton.IsVisible = isTask;
                connectButton.IsVisible = disconnectButton.IsVisible = loadTasksButton.IsVisible = isConnection;
                startTaskImpactButton.IsVisible = stopTaskImpactButton.IsVisible = isImpact;
            })
            .DisposeWith(disposables);

        this.BindCommand(ViewModel, vm => vm.StartTaskReactiveCommand, v => v.startTaskButton, vm => vm.DefaultStartTaskArgs)
            .DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.StopTaskReactiveCommand, v => v.stopTaskButton, vm => vm.DefaultStopTaskArgs)
            .DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.ConnectReactiveCommand, v => v.connectButton, vm => vm.DefaultConnectArgs)
            .DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.DisconnectReactiveCommand, v => v.disconnectButton, vm => vm.DefaultDisconnectArgs)
            .DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.LoadTasksReactiveCommand, v => v.loadTasksButton, vm => vm.DefaultLoadTasksArgs)
            .DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.StartTaskImpactReactiveCommand, v => v.startTaskImpactButton, vm => vm.DefaultStartTaskImpactArgs)
            .DisposeWith(disposables);
        // The stop button for impacts passes the cancel arguments.
        this.BindCommand(ViewModel, vm => vm.StopTaskImpactReactiveCommand, v => v.stopTaskImpactButton, vm => vm.DefaultCancelTaskImpactArgs)
            .DisposeWith(disposables);
    }

    private void BuildCommandsArgs(ContactViewModel? contact)
    {
        // Nothing is built before a contact is selected or while no view model is set.
        if (contact is null || ViewModel is not { } viewModel)
            return;
        try
        {
            viewModel.BuildCommandsArgs(contact);
        }
        catch (Exception exception)
        {
            // The error is logged instead of thrown, so one contact's failure does not end the
            // selection subscription that calls this method.
            Trace.TraceError($"The command arguments of {contact.DisplayName} could not be made: {exception}");
        }
    }

    private void SetCommandsToggleText(bool panelIsVisible)
        => commandsToggleButton.Content = panelIsVisible ? UiText.MainWindow_HideCommands : UiText.MainWindow_ShowCommands;

    private void ToggleCommandsPanel()
    {
        if (ViewModel is not { } viewModel)
            return;
        // Arguments are rebuilt just before the panel opens, so its buttons get the current
        // contact's values.
        if (!viewModel.IsVisibleCommandsPanel)
            BuildCommandsArgs(viewModel.SelectedContactViewModel);
        var command = viewModel.IsVisibleCommandsPanel
            ? viewModel.HideCommandsPanelReactiveCommand
            : viewModel.ShowCommandsPanelReactiveCommand;
        // The empty error handler keeps a failing command from being raised as an unhandled error.
        command.Execute().Subscribe(_ => { }, _ => { });
    }

    #region Chat

    /// <summary>Shows the messages of <paramref name="chat"/> and follows new ones to the end.</summary>
    private void ShowChat(ChatViewModel? chat)
    {
        // The same chat again does nothing, so the handler is never attached twice.
        if (ReferenceEquals(chat, _shownChat))
            return;
        // Detached before switching; otherwise the old chat's changes would keep scrolling this
        // window.
        if (_shownChat is not null)
            _shownChat.Messages.CollectionChanged -= OnMessagesChanged;
        _shownChat = chat;
        // A null chat leaves the list empty.
        messagesList.ItemsSource = chat?.Messages;
        if (chat is not null)
            chat.Messages.CollectionChanged += OnMessagesChanged;
        ScrollMessagesToEnd();
    }

    private void OnMessagesChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // Older history is inserted at the top: the view stays where it is. New messages go to the end.
        if (e.Action == NotifyCollectionChangedAction.Add && sender is IList<MessageViewModel> messages
            && e.NewStartingIndex + (e.NewItems?.Count ?? 1) >= messages.Count)
        {
            // For example, one message added at index 9 of a list of 10 gives 9 + 1 = 10 >= 10, so
            // the view scrolls. Five history items inserted at index 0 of a list of 15 give 5 <
            // 15, so it does not. A null NewItems counts as one item.
            ScrollMessagesToEnd();
        }
        else if (e.Action == NotifyCollectionChangedAction.Reset)
        {
            // A reset, such as a cleared and refilled collection, also scrolls to the end.
            ScrollMessagesToEnd();
        }
    }

    /// <summary>
    /// Posted at background priority, so the scroll runs after layout has placed the new items
    /// rather than before.
    /// </summary>
    private void ScrollMessagesToEnd()
        => Dispatcher.UIThread.Post(() => messagesScroll.ScrollToEnd(), DispatcherPriority.Background);

    private void OnChatMessageKeyDown(object? sender, KeyEventArgs e)
    {
        if (ViewModel is not { } viewModel)
            return;
        switch (e.Key)
        {
            // Only a bare Enter sends; Enter with modifiers is left to the text box.
            case Key.Enter when e.KeyModifiers == KeyModifiers.None:
                e.Handled = true;
                // Not awaited, so the handler returns at once with Handled set;
                // SendChatMessageAsync logs its own failures.
                _ = SendChatMessageAsync();
                break;
            case Key.Up when e.KeyModifiers == KeyModifiers.None:
                e.Handled = true;
                viewModel.GetUpperMessage();
                // The caret moves to the end of the recalled text, so typing continues after it.
                chatMessageBox.CaretIndex = chatMessageBox.Text?.Length ?? 0;
                break;
            case Key.Down when e.KeyModifiers == KeyModifiers.None:
                e.Handled = true;
                viewModel.GetDownerMessage();
                chatMessageBox.CaretIndex = chatMessageBox.Text?.Length ?? 0;
                break;
        }
    }

    /// <summary>
    /// Sends the typed text through <c>SendMessageToChatReactiveCommand</c>, then empties the box.
    /// </summary>
    private async Task SendChatMessageAsync()
    {
        // A disabled send button also blocks Enter, so one binding holds the rule for sending.
        if (ViewModel is not { } viewModel || !sendButton.IsEnabled)
            return;
        var text = chatMessageBox.Text ?? string.Empty;
        try
        {
            await viewModel.SendMessageToChatReactiveCommand.Execute(text);
        }
        catch (Exception exception)
        {
            Trace.TraceError($"Sending a chat message failed: {exception}");
        }
        // Cleared only when the text is unchanged, so anything typed while the command ran is
        // kept.
        if (chatMessageBox.Text == text)
            chatMessageBox.Text = string.Empty;
    }

    /// <summary>Lets the user pick a file whose path goes to the chat (the robot's file InputBox).</summary>
    private async Task ChooseFileForChatAsync()
    {
        if (ViewModel is not { } viewModel)
            return;
        // A null or empty result sends nothing.
        var path = await PickFileAsync(UiText.FileDialog_AnyFile, null);
        if (!string.IsNullOrEmpty(path))
            await viewModel.SetSelectedFilePathCommand.Execute(path);
    }

    /// <summary>
    /// An async void event handler has no caller to receive exceptions, so every exception is
    /// caught inside it.
    /// </summary>
    private async void OnMessageButtonClick(object? sender, RoutedEventArgs e)
    {
        if (e.Source is not Button button || ViewModel is not { } viewModel)
            return;
        try
        {
            // Buttons are told apart by style class. Any other button is left unhandled and its
            // click keeps bubbling.
            if (button.Classes.Contains("chooseFile"))
            {
                e.Handled = true;
                await ChooseFileForChatAsync();
            }
            else if (button.Classes.Contains("openParameters"))
            {
                e.Handled = true;
                // Without a selected contact or a properties command, nothing runs.
                if (viewModel.SelectedContactViewModel?.ShowPropertiesWindowCommand is { } command)
                    await command.Execute();
            }
        }
        catch (Exception exception)
        {
            Trace.TraceError($"A chat message button failed: {exception}");
        }
    }

    #endregion

    #region Drag and drop

    private static void OnDragOver(object? sender, DragEventArgs e)
    {
        // Only file drops get the copy effect; any other data is refused.
        e.DragEffects = e.DataTransfer.Contains(DataFormat.File) ? DragDropEffects.Copy : DragDropEffects.None;
    }

    /// <summary>A project file dropped anywhere on the window is added as a local task contact.</summary>
    private async void OnDrop(object? sender, DragEventArgs e)
    {
        if (ViewModel is not { } viewModel)
            return;
        // Only the first file with a local path is used. Other files in the same drop are ignored,
        // and items without a local path are skipped.
        var path = e.DataTransfer.TryGetFiles()?.Select(file => file.TryGetLocalPath()).FirstOrDefault(p => !string.IsNullOrEmpty(p));
        if (path is null)
            return;
        // Marked as handled only once a usable path has been found.
        e.Handled = true;
        try
        {
            await viewModel.DragDropLocalProjectReactiveCommand.Execute(path);
        }
        catch (Exception exception)
        {
            Trace.TraceError($"Adding the dropped project failed: {exception}");
        }
    }

    #endregion
}
