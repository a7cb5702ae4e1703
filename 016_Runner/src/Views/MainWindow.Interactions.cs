using System.Reactive;
using System.Reactive.Disposables;
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using ReactiveUI;
using Runner.Core.Arguments;
using Runner.Core.Contacts.Connections;
using Runner.Core.Contacts.Impacts;
using Runner.Core.Contacts.Tasks;
using Runner.Core.MessageBox;
using Runner.Core.Models.Settings;
using Runner.Core.ViewModels.Contacts;
using UiText = Runner.LocalizationUI.Resources;
using Runner.Views.Dialogs;
using DialogResult = Runner.Core.Util.DialogResult;

namespace Runner.Views;

/// <summary>
/// The handlers of the view model's 13 interactions and of the contacts' parameters window: dialogs, the file picker, scrolling the
/// contact list and the commands button. Each handler runs on the UI thread, whichever thread
/// the view model asks from.
/// </summary>
public partial class MainWindow
{
    private void RegisterInteractionHandlers(CompositeDisposable disposables)
    {
        if (ViewModel is not { } viewModel)
            return;

        viewModel.SwitchSelectedContactInteraction.RegisterHandler(context => OnUi(() =>
        {
            ScrollContactIntoView(context.Input);
            context.SetOutput(Unit.Default);
        })).DisposeWith(disposables);

        viewModel.ShowFileDialogInteraction.RegisterHandler(context => OnUi(async () =>
            context.SetOutput(await PickFileAsync(UiText.FileDialog_Title, context.Input.Filters)))).DisposeWith(disposables);

        viewModel.ShowSettingsDialogInteraction.RegisterHandler(context => OnUi(async () =>
        {
            var edited = await new SettingsWindow(context.Input).ShowDialog<AllSettingsWindowData?>(this);
            if (edited != null)
            {
                App.ApplySettings(edited.SettingsModel);
            }

            context.SetOutput(edited ?? context.Input);
        })).DisposeWith(disposables);

        viewModel.ShowMessageBoxInteraction.RegisterHandler(context => OnUi(async () =>
            context.SetOutput(await ShowMessageBoxAsync(context.Input)))).DisposeWith(disposables);

        viewModel.ShowMessageBoxWithCheckboxInteraction.RegisterHandler(context => OnUi(async () =>
            context.SetOutput(await ShowMessageBoxAsync(context.Input)))).DisposeWith(disposables);

        viewModel.EditLocalTaskContactInteraction.RegisterHandler(context => OnUi(async () =>
        {
            await EditTaskContactAsync(context.Input);
            context.SetOutput(context.Input);
        })).DisposeWith(disposables);

        viewModel.EditMasterTaskContactInteraction.RegisterHandler(context => OnUi(async () =>
        {
            await EditTaskContactAsync(context.Input);
            context.SetOutput(context.Input);
        })).DisposeWith(disposables);

        viewModel.EditMasterTaskImpactContactInteraction.RegisterHandler(context => OnUi(async () =>
        {
            await EditTaskImpactContactAsync(context.Input);
            context.SetOutput(context.Input);
        })).DisposeWith(disposables);

        viewModel.EditMasterConnectionContactInteraction.RegisterHandler(context => OnUi(async () =>
        {
            await EditMasterConnectionAsync(context.Input, UiText.EditContact_Title);
            context.SetOutput(context.Input);
        })).DisposeWith(disposables);

        // A new connection: null when the dialog is cancelled.
        viewModel.ShowMasterConnectionWindowInteraction.RegisterHandler(context => OnUi(async () =>
        {
            var connection = context.Input ?? new MasterConnectionContact();
            var accepted = await EditMasterConnectionAsync(connection, UiText.MasterConnection_NewTitle);
            context.SetOutput(accepted ? connection : null!);
        })).DisposeWith(disposables);

        viewModel.ShowMasterProjectsInteraction.RegisterHandler(context => OnUi(async () =>
        {
            await new MasterProjectsWindow(context.Input).ShowDialog<bool>(this);
            context.SetOutput(context.Input);
        })).DisposeWith(disposables);

        viewModel.ChangeCommandsIconInteraction.RegisterHandler(context => OnUi(() =>
        {
            SetCommandsToggleText(context.Input);
            context.SetOutput(Unit.Default);
        })).DisposeWith(disposables);

        // Shared by every contact: its ShowPropertiesWindowCommand waits until the window is closed.
        ContactViewModel.ShowParametersWindowInteraction.RegisterHandler(context => OnUi(async () =>
        {
            await new ParametersWindow(context.Input).ShowDialog(this);
            context.SetOutput(Unit.Default);
        })).DisposeWith(disposables);

        // No animation: the message is already in the chat.
        viewModel.RunSendAnimationInteraction.RegisterHandler(context => context.SetOutput(Unit.Default))
            .DisposeWith(disposables);
    }

    private static Task OnUi(Action action)
        => Dispatcher.UIThread.CheckAccess() ? RunNow(action) : Dispatcher.UIThread.InvokeAsync(action).GetTask();

    private static Task OnUi(Func<Task> action)
        => Dispatcher.UIThread.CheckAccess() ? action() : Dispatcher.UIThread.InvokeAsync(action);

    private static Task RunNow(Action action)
    {
        action();
        return Task.CompletedTask;
    }

    private void ScrollContactIntoView(int index)
    {
        // The list follows the view model's contacts on the UI thread, so it may not hold the
        // index yet: scroll once the pending updates are in.
        Dispatcher.UIThread.Post(() =>
        {
            if (index >= 0 && index < contactsList.ItemCount)
                contactsList.ScrollIntoView(index);
        }, DispatcherPriority.Background);
    }

    /// <summary>The message box; closing it without a button gives <see cref="DialogResult.Cancel"/>.</summary>
    private async Task<DialogResult> ShowMessageBoxAsync(MessageBoxArgs args)
        => await new MessageBoxWindow(args).ShowDialog<DialogResult?>(this) ?? DialogResult.Cancel;

    /// <summary>
    /// Opens a file picker with the given filters; the local path of the chosen file, or null.
    /// A filter's extensions may be written "zip", ".zip" or "*.zip", several in one string
    /// separated by ';', ',' or spaces.
    /// </summary>
    internal async Task<string?> PickFileAsync(string title, IEnumerable<OpenFileDialogFilter>? filters)
    {
        var fileTypes = filters?
            .Select(filter => new FilePickerFileType(filter.FilterName)
            {
                Patterns = filter.Extensions
                    .SelectMany(extension => extension.Split([';', ',', ' '], StringSplitOptions.RemoveEmptyEntries))
                    .Select(extension => "*." + extension.TrimStart('*').TrimStart('.'))
                    .Distinct()
                    .ToList(),
            })
            .Where(type => type.Patterns is { Count: > 0 })
            .ToList();
        if (fileTypes is { Count: > 0 })
            fileTypes.Add(FilePickerFileTypes.All);

        var files = await StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = title,
            AllowMultiple = false,
            FileTypeFilter = fileTypes is { Count: > 0 } ? fileTypes : null,
        });
        return files.Select(file => file.TryGetLocalPath()).FirstOrDefault(path => !string.IsNullOrEmpty(path));
    }

    /// <summary>Edits a task contact's name, icon letters and step writing in place; false when cancelled.</summary>
    private async Task<bool> EditTaskContactAsync(TaskContactBase contact)
    {
        var form = new ContactEditForm
        {
            Title = UiText.EditContact_Title,
            DisplayName = contact.DisplayStyle.DisplayName,
            IconLetters = contact.DisplayStyle.IconLetters,
            WriteRobotSteps = contact.WriteRobotStepsToHistory,
        };
        if (!await new ContactEditWindow(form).ShowDialog<bool>(this))
            return false;
        contact.DisplayStyle.DisplayName = form.DisplayName!;
        contact.DisplayStyle.IconLetters = form.IconLetters!;
        contact.WriteRobotStepsToHistory = form.WriteRobotSteps ?? false;
        return true;
    }

    /// <summary>
    /// Edits a task run's name, icon letters and description in place; a new name marks it as
    /// renamed by the user, so the master's name no longer replaces it.
    /// </summary>
    private async Task<bool> EditTaskImpactContactAsync(MasterTaskImpactContact contact)
    {
        var form = new ContactEditForm
        {
            Title = UiText.EditContact_Title,
            DisplayName = contact.DisplayStyle.DisplayName,
            IconLetters = contact.DisplayStyle.IconLetters,
            Description = contact.Description,
        };
        if (!await new ContactEditWindow(form).ShowDialog<bool>(this))
            return false;
        if (form.DisplayName != contact.DisplayStyle.DisplayName)
            contact.NameWasChangedByUser = true;
        contact.DisplayStyle.DisplayName = form.DisplayName!;
        contact.DisplayStyle.IconLetters = form.IconLetters!;
        contact.Description = form.Description!;
        return true;
    }

    /// <summary>
    /// Edits a master connection in place: name, icon letters, address, login, password (stored
    /// encrypted by <see cref="MasterConnectionContact.SetPassword"/>) and auto-connect.
    /// A password that can't be decrypted here is shown empty, and stays as it is unless a new one is typed.
    /// </summary>
    private async Task<bool> EditMasterConnectionAsync(MasterConnectionContact contact, string title)
    {
        var oldPassword = contact.GetPassword();
        var form = new ContactEditForm
        {
            Title = title,
            DisplayName = contact.DisplayStyle.DisplayName,
            IconLetters = contact.DisplayStyle.IconLetters,
            Address = contact.Address,
            Login = contact.Login,
            Password = oldPassword ?? string.Empty,
            AutoConnect = contact.AutoConnect,
        };
        if (!await new ContactEditWindow(form).ShowDialog<bool>(this))
            return false;
        contact.DisplayStyle.DisplayName = form.DisplayName!;
        contact.DisplayStyle.IconLetters = form.IconLetters!;
        contact.Address = form.Address!;
        contact.Login = form.Login!;
        var passwordChanged = oldPassword is null ? form.Password is { Length: > 0 } : form.Password != oldPassword;
        if (passwordChanged)
            contact.SetPassword(form.Password);
        contact.AutoConnect = form.AutoConnect ?? false;
        return true;
    }
}
