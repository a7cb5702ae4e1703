/*
 * Starts the Runner through RunnerHost on Avalonia's headless platform. Each test drives the main
 * view model's reactive commands and answers the dialogs they open with host.DialogAsync and
 * Press. Commands run asynchronously, so the tests poll with WaitUntilAsync instead of relying on
 * timing. Hosts in these tests share stored contacts, chat history and settings, so tests count
 * contacts against a baseline, and any test that changes settings writes the defaults back at the
 * end.
 */
using System.Globalization;
using System.Reactive.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.VisualTree;
using Runner.Core.Localization;
using Runner.Core.Services;
using Runner.Core.Settings;
using Runner.Core.ViewModels.Contacts.Runner;
using Runner.Core.ViewModels.Contacts.Tasks;
using Runner.Views.Dialogs;
using static Tests.Runner.RunnerHost;
using UiText = Runner.LocalizationUI.Resources;

namespace Tests.Runner;

/// <summary>The Runner's window and its view model as the program starts them.</summary>
[Collection("Runner")]
public class RunnerTests
{
    /// <summary>
    /// Copies the sample into a new temporary folder on every call, so each call returns a distinct
    /// .pixproj path. Single throws if the sample folder holds no project file or more than one.
    /// </summary>
    private static string ExampleProject()
    {
        var folder = Directory.CreateTempSubdirectory("runner-project-").FullName;
        foreach (var file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "samples", "Example")))
        {
            File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
        }

        return Directory.GetFiles(folder, "*.pixproj").Single();
    }

    [AvaloniaFact]
    public async Task Start_shows_the_runner_contact_first_with_the_licence_message_and_keeps_the_chat_across_restarts()
    {
        // The first host is disposed before the second one starts, so the second can only find the
        // chat through what was stored.
        using (var host = new RunnerHost())
        {
            var runner = host.ViewModel;
            // Contacts and the active chat are filled in asynchronously after start-up.
            await WaitUntilAsync(() => runner.Contacts.Count > 0 && runner.ActiveChatViewModel != null);
            Assert.IsType<RunnerContactViewModel>(runner.Contacts[0]);
            Assert.Equal(runner.Contacts[0].ContactGuid, runner.ActiveChatViewModel.ContactGuid);
            // The licence error is expected here, in the runner contact's own chat.
            await WaitUntilAsync(() => runner.ActiveChatViewModel.Messages.Any(m => m.TextMessage == Resources.ChatMessageBuilder_LicenseError));

            // Subscribe sets the command running; the test then waits for the message to appear
            // instead of waiting for the command's result.
            runner.SendMessageToChatReactiveCommand.Execute("hello robot").Subscribe();
            await WaitUntilAsync(() => runner.ActiveChatViewModel.Messages.Any(m => m.TextMessage == "hello robot"));
        }

        using var again = new RunnerHost();
        // The null-conditional covers the time before the new host has opened a chat.
        await WaitUntilAsync(() => again.ViewModel.ActiveChatViewModel?.Messages.Any(m => m.TextMessage == "hello robot") == true);
    }

    [AvaloniaFact]
    public async Task A_local_project_is_added_searched_edited_and_removed_through_the_dialogs()
    {
        using var host = new RunnerHost();
        var runner = host.ViewModel;
        await WaitUntilAsync(() => runner.Contacts.Count > 0);

        // The file has the project extension but its content is not a project.
        var notAProject = Path.Combine(Directory.CreateTempSubdirectory().FullName, "notes.pixproj");
        File.WriteAllText(notAProject, "not a project");
        runner.DragDropLocalProjectReactiveCommand.Execute(notAProject).Subscribe();
        // Answering No to the box this drop opens adds nothing. The same drop answered Yes at the
        // end of this test adds a contact anyway.
        Press(await host.DialogAsync<MessageBoxWindow>(), UiText.Dialog_No);

        // A baseline is taken because earlier tests in the collection can leave stored contacts
        // behind.
        var before = runner.Contacts.OfType<LocalTaskContactViewModel>().ToList();
        runner.DragDropLocalProjectReactiveCommand.Execute(ExampleProject()).Subscribe();
        await WaitUntilAsync(() => runner.Contacts.OfType<LocalTaskContactViewModel>().Count() == before.Count + 1);
        // Except against the baseline picks out just the contact that was added.
        var task = runner.Contacts.OfType<LocalTaskContactViewModel>().Except(before).Single();

        runner.ContactsSearchString = task.DisplayName;
        // Searching by the new task's name leaves only that contact visible, the runner contact
        // included in what is hidden.
        await WaitUntilAsync(() => task.IsVisible && runner.Contacts.Count(c => c.IsVisible) == 1);
        runner.ClearSearchCommand.Execute().Subscribe();
        await WaitUntilAsync(() => runner.Contacts.All(c => c.IsVisible));

        // The edit command completes only after its dialog closes, so its task is taken before the
        // dialog is answered.
        var editing = runner.EditContactReactiveCommand.Execute(task).ToTask();
        var edit = await host.DialogAsync<ContactEditWindow>();
        edit.displayNameBox.Text = "Sum robot";
        Press(edit, "okButton");
        await editing;
        Assert.Equal("Sum robot", task.DisplayName);

        // The contact to remove is named by its display name, which is now the edited one.
        runner.RemoveContactReactiveCommand.Execute("Sum robot").Subscribe();
        Press(await host.DialogAsync<MessageBoxWindow>(), UiText.Dialog_Yes);
        await WaitUntilAsync(() => !runner.Contacts.Contains(task));
        var contacts = host.Get<global::Runner.Core.Services.IContactService>();
        // Stored contacts catch up after the list does, so this polls storage up to 100 times, 100
        // ms apart, before failing.
        for (var tries = 0; (await contacts.LoadRecentContactsAsync()).Count > before.Count; tries++)
        {
            Assert.True(tries < 100, "The removed contact stays stored.");
            await Task.Delay(100);
        }

        // Added anyway, the project that can't be read still gets its contact in the list.
        runner.DragDropLocalProjectReactiveCommand.Execute(notAProject).Subscribe();
        Press(await host.DialogAsync<MessageBoxWindow>(), UiText.Dialog_Yes);
        await WaitUntilAsync(() => runner.Contacts.OfType<LocalTaskContactViewModel>().Count() == before.Count + 1);
    }

    [AvaloniaFact]
    public async Task A_project_already_in_the_list_is_told_and_not_added_again_from_the_file_dialog_or_a_drop()
    {
        using var host = new RunnerHost();
        var runner = host.ViewModel;
        await WaitUntilAsync(() => runner.Contacts.Count > 0);
        var project = ExampleProject();
        // The handler answers the file dialog with the project's path. Disposing it at the end of
        // the test unregisters it.
        using var chosen = runner.ShowFileDialogInteraction.RegisterHandler(context => context.SetOutput(project));
        int Tasks() => runner.Contacts.OfType<LocalTaskContactViewModel>().Count();
        var before = Tasks();
        await runner.AddLocalProjectReactiveCommand.Execute().ToTask();
        await WaitUntilAsync(() => Tasks() == before + 1);

        // Waits for the box the refused add opens, checks its message, closes it, and then lets
        // the add finish.
        async Task RefusedAsync(Task adding)
        {
            var box = await host.DialogAsync<MessageBoxWindow>();
            Assert.Equal(Resources.MainWindowViewModel_ChooseProject_ProjectExistsMessage, box.message.Text);
            Press(box, UiText.Dialog_Ok);
            await adding;
        }
        // The same project is refused both from the file dialog and from a drop.
        await RefusedAsync(runner.AddLocalProjectReactiveCommand.Execute().ToTask());
        await RefusedAsync(runner.DragDropLocalProjectReactiveCommand.Execute(project).ToTask());
        Assert.Equal(before + 1, Tasks());
    }

    [AvaloniaFact]
    public async Task With_the_order_of_selection_set_a_removal_selects_the_contact_selected_before()
    {
        using var host = new RunnerHost();
        var runner = host.ViewModel;
        var settings = host.Get<ISettings>();
        // With this setting on, removing a contact selects the one selected before it. The
        // defaults are written back at the end of the test so later tests in the collection see
        // them.
        await settings.WriteSettingsAsync(new global::Runner.Core.Models.Settings.SettingsModel { RemoveSelectOrderHistory = true });
        var removed = await RunnerRobotTests.AddAndSelectAsync(host, "Example", "Removed");
        var kept = await RunnerRobotTests.AddAndSelectAsync(host, "Example", "Kept");
        // Kept was selected last, so selecting Removed again leaves Kept as the one selected
        // before it.
        host.Window.contactsList.SelectedItem = removed;
        await WaitUntilAsync(() => runner.ActiveChatViewModel?.ContactGuid == removed.ContactGuid);

        runner.RemoveContactReactiveCommand.Execute(removed.DisplayName).Subscribe();
        Press(await host.DialogAsync<MessageBoxWindow>(), UiText.Dialog_Yes);

        // After the removal the selection goes back to Kept, not to some other contact in the
        // list.
        await WaitUntilAsync(() => runner.ActiveChatViewModel?.ContactGuid == kept.ContactGuid);
        Assert.Same(kept, runner.SelectedContactViewModel);
        await settings.WriteSettingsAsync(new global::Runner.Core.Models.Settings.SettingsModel());
    }

    [AvaloniaFact]
    public async Task A_contact_row_shows_the_number_of_its_unread_messages_until_its_chat_is_read()
    {
        using var host = new RunnerHost();
        var runner = host.ViewModel;
        var task = await RunnerRobotTests.AddAndSelectAsync(host, "Example", "Unread");
        // The runner contact's chat is opened so that the task's chat stays unread.
        host.Window.contactsList.SelectedItem = runner.Contacts[0];
        await WaitUntilAsync(() => runner.ActiveChatViewModel?.ContactGuid == runner.Contacts[0].ContactGuid);

        // Two message ids for the task should show as a count of 2.
        UnreadMessageService.AddUnreadMessage(task.ContactGuid, Guid.NewGuid());
        UnreadMessageService.AddUnreadMessage(task.ContactGuid, Guid.NewGuid());
        // Finds the Border with the "unread" class inside the task's row of the contacts list.
        Border Badge() => host.Window.contactsList.ContainerFromItem(task)!.GetVisualDescendants().OfType<Border>().Single(b => b.Classes.Contains("unread"));
        await WaitUntilAsync(() => Badge() is { IsVisible: true, Child: TextBlock { Text: "2" } });

        host.Window.contactsList.SelectedItem = task;
        // Opening the task's chat reads its messages, which hides the badge.
        await WaitUntilAsync(() => !Badge().IsVisible);
    }

    [AvaloniaFact]
    public async Task A_task_moved_by_priority_goes_in_front_of_the_other_tasks_and_behind_the_runner_contact()
    {
        using var host = new RunnerHost();
        var runner = host.ViewModel;
        await WaitUntilAsync(() => runner.Contacts.Count > 0);
        var before = runner.Contacts.OfType<LocalTaskContactViewModel>().Count();
        runner.DragDropLocalProjectReactiveCommand.Execute(ExampleProject()).Subscribe();
        await WaitUntilAsync(() => runner.Contacts.OfType<LocalTaskContactViewModel>().Count() == before + 1);
        // A second copy in a new folder is a different project, so it is not refused as already in
        // the list.
        runner.DragDropLocalProjectReactiveCommand.Execute(ExampleProject()).Subscribe();
        await WaitUntilAsync(() => runner.Contacts.OfType<LocalTaskContactViewModel>().Count() == before + 2);

        // As when its robot starts: the task is the selected contact.
        var last = runner.Contacts.OfType<LocalTaskContactViewModel>().Last();
        // The command moves the selected task, so the test selects it first.
        host.Window.contactsList.SelectedItem = last;
        await WaitUntilAsync(() => runner.SelectedContactViewModel == last);
        await runner.MoveContactWithPriorityReactiveCommand.Execute(last).ToTask();

        // The runner contact keeps first place, and the moved task comes right after it.
        Assert.IsType<RunnerContactViewModel>(runner.Contacts[0]);
        Assert.Same(last, runner.Contacts[1]);
    }

    [AvaloniaFact]
    public async Task Settings_dialog_saves_and_applies_the_language()
    {
        using var host = new RunnerHost();
        await WaitUntilAsync(() => host.ViewModel.Contacts.Count > 0);

        // The command completes only after its dialog closes, so it is started before the dialog
        // is filled in.
        var setting = host.ViewModel.OpenSettingsReactiveCommand.Execute().ToTask();
        var dialog = await host.DialogAsync<SettingsWindow>();
        dialog.languageBox.SelectedItem = Language.Spanish;
        dialog.messagesPortionBox.Value = 20;
        Press(dialog, "okButton");
        await setting;

        // Saving the dialog also applies the language to the UI culture.
        Assert.Equal("es-ES", CultureInfo.CurrentUICulture.Name);
        var saved = await host.Get<ISettings>().ReadSettingsAsync();
        Assert.Equal((Language.Spanish, 20), (saved.Language, saved.MessagesPortion));
        // Both the stored settings and the applied culture are reset, so later tests run with the
        // defaults.
        await host.Get<ISettings>().WriteSettingsAsync(new global::Runner.Core.Models.Settings.SettingsModel());
        global::Runner.App.ApplySettings(new global::Runner.Core.Models.Settings.SettingsModel());
    }
}

/// <summary>
/// With DisableParallelization, this collection's tests also never run alongside tests of other
/// collections.
/// </summary>
[CollectionDefinition("Runner", DisableParallelization = true)]
public class RunnerCollection
{
}
