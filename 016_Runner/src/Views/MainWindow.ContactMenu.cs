using System.Windows.Input;
using Avalonia.Controls;
using Avalonia.VisualTree;
using Runner.Core.ViewModels;
using Runner.Core.ViewModels.Contacts;
using Runner.Core.ViewModels.Contacts.Tasks;
using UiText = Runner.LocalizationUI.Resources;

namespace Runner.Views;

/// <summary>
/// The context menu of a contact in the list, built when it is asked for, from the view model's
/// contact commands.
/// </summary>
public partial class MainWindow
{
    private void OnContactContextRequested(object? sender, ContextRequestedEventArgs e)
    {
        if (ViewModel is not { } viewModel)
            return;
        var item = (e.Source as Control)?.FindAncestorOfType<ListBoxItem>(includeSelf: true);
        if (item?.DataContext is not ContactViewModel contact)
            return;

        var items = BuildContactMenuItems(viewModel, contact);
        if (items.Count == 0)
            return;
        var menu = new ContextMenu { ItemsSource = items };
        e.Handled = true;
        menu.Open(item);
    }

    /// <summary>
    /// The commands the contact view model was given (edit, move, history, remove) and its
    /// parameters window when its project has parameters. Clearing and opening the history act on
    /// the open chat, so they are enabled for the contact whose chat is open.
    /// </summary>
    internal static List<MenuItem> BuildContactMenuItems(MainWindowViewModel viewModel, ContactViewModel contact)
    {
        var items = new List<MenuItem>();

        if (contact.EditContactCommand is { } edit)
            items.Add(Item(UiText.ContactMenu_Edit, edit, contact));
        if (contact.HasParameters)
            items.Add(Item(UiText.ContactMenu_Parameters, contact.ShowPropertiesWindowCommand, null));
        if (contact is TaskContactViewModel { MoveWithPriorityCommand: { } move } task)
            items.Add(Item(UiText.ContactMenu_MoveWithPriority, move, task));

        var chatIsOpen = ReferenceEquals(viewModel.SelectedContactViewModel, contact)
                         && viewModel.ActiveChatViewModel?.ContactGuid == contact.ContactGuid;
        if (contact.ClearChatHistoryCommand is { } clearHistory)
            items.Add(Item(UiText.ContactMenu_ClearHistory, clearHistory, contact.DisplayName, chatIsOpen));
        if (contact.OpenHistoryFolderCommand is { } openHistoryFolder)
            items.Add(Item(UiText.ContactMenu_OpenHistoryFolder, openHistoryFolder, null, chatIsOpen));

        if (contact.RemoveContactCommand is { } remove)
            items.Add(Item(UiText.ContactMenu_Remove, remove, contact.DisplayName));
        return items;
    }

    private static MenuItem Item(string header, ICommand command, object? parameter, bool isEnabled = true)
        => new() { Header = header, Command = command, CommandParameter = parameter, IsEnabled = isEnabled };
}
