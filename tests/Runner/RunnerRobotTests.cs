/*
 * Drives the Runner's view model and its headless main window end to end. Each test builds a
 * RunnerHost, adds a copied sample project through the drag-and-drop command and selects it so its
 * chat loads. It then starts, stops or answers robots and polls the chat messages and task
 * statuses until the expected state shows. Each start or stop calls BuildCommandsArgs for the task
 * right before executing with DefaultStartTaskArgs or DefaultStopTaskArgs. Disposing the host
 * closes the window and fails a test whose commands threw.
 */
using System.Reactive.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Runner.Core.Localization;
using Runner.Core.Models.Messages.MessagesManagement;
using Runner.Core.ViewModels;
using Runner.Core.ViewModels.Contacts.Runner;
using Runner.Core.ViewModels.Contacts.Tasks;
using Runner.Views.Dialogs;
using static Tests.Runner.RunnerHost;

namespace Tests.Runner;

/// <summary>Robots run from the Runner's window.</summary>
[Collection("Runner")]
public class RunnerRobotTests
{
    /// <summary>Adds a copy of the sample project, or of the project folder given, (its project file named <paramref name="name"/>) and selects it.</summary>
    internal static async Task<LocalTaskContactViewModel> AddAndSelectAsync(RunnerHost host, string sample, string? name = null)
    {
        var runner = host.ViewModel;
        // Waiting for the contacts to load first makes the snapshot below complete, so the newly
        // added task can be told apart by set difference.
        await WaitUntilAsync(() => runner.Contacts.Count > 0);
        var before = runner.Contacts.OfType<LocalTaskContactViewModel>().ToList();
        // Each call copies into a fresh temporary folder, so the sample beside the test binaries
        // is never changed and two adds of the same sample get distinct folders.
        var folder = Directory.CreateTempSubdirectory("runner-robot-").FullName;
        // A rooted path is used as given, such as a folder a test wrote itself; otherwise the name
        // is looked up under samples in the output directory. Only top-level files are copied.
        foreach (var file in Directory.GetFiles(Path.IsPathRooted(sample) ? sample : Path.Combine(AppContext.BaseDirectory, "samples", sample)))
        {
            // With a name such as "Asker", any project file is copied as Asker.pixproj while other
            // files keep their names; without a name every file keeps its own.
            var copy = name != null && file.EndsWith(".pixproj") ? name + ".pixproj" : Path.GetFileName(file);
            File.Copy(file, Path.Combine(folder, copy));
        }

        // Single throws unless the copy holds exactly one project file. The command is subscribed
        // to, not awaited; the wait below observes its effect.
        runner.DragDropLocalProjectReactiveCommand.Execute(Directory.GetFiles(folder, "*.pixproj").Single()).Subscribe();
        await WaitUntilAsync(() => runner.Contacts.OfType<LocalTaskContactViewModel>().Count() > before.Count);
        // Except against the snapshot picks the task that was just added; Single fails if none or
        // more than one appeared.
        var task = runner.Contacts.OfType<LocalTaskContactViewModel>().Except(before).Single();
        host.Window.contactsList.SelectedItem = task;
        // The chat and the contact's parameters load on selection, as before a user's click.
        await WaitUntilAsync(() => runner.ActiveChatViewModel?.ContactGuid == task.ContactGuid && runner.ActiveChatViewModel.IsInitialized);
        await Task.Delay(1000);
        return task;
    }

    /// <summary>
    /// A substring match, so a message that embeds the text among other words counts too.
    /// </summary>
    internal static bool Shows(ChatViewModel chat, string text) => chat.Messages.Any(m => m.TextMessage.Contains(text));

    /// <summary>Starts the task from the commands panel and waits for its next finish message.</summary>
    internal static async Task RunToTheEndAsync(MainWindowViewModel runner, TaskContactViewModel task)
    {
        var chat = runner.ActiveChatViewModel!;
        var finished = string.Format(Resources.MessagesManager_RobotFinished, task.DisplayName);
        // Counting earlier finish messages lets a repeated run of the same task wait for a new
        // one; with one finish already shown, for example, the wait needs two.
        var before = chat.Messages.Count(m => m.TextMessage == finished);
        runner.BuildCommandsArgs(task);
        // Awaiting the command covers only the start; the finish arrives later in the chat, hence
        // the 60-second wait.
        await runner.StartTaskReactiveCommand.Execute(runner.DefaultStartTaskArgs).ToTask();
        await WaitUntilAsync(() => chat.Messages.Count(m => m.TextMessage == finished) > before, 60);
    }

    [AvaloniaFact]
    public async Task A_local_project_runs_with_the_licence_message_its_steps_in_the_chat_reports_its_finish_and_writes_a_launch_record()
    {
        using var host = new RunnerHost();
        var runner = host.ViewModel;
        var task = await AddAndSelectAsync(host, "Example");
        // The edit command completes only when its dialog closes, so it is kept as a task while
        // the dialog is found and confirmed, then awaited.
        var editing = runner.EditContactReactiveCommand.Execute(task).ToTask();
        var edit = await host.DialogAsync<ContactEditWindow>();
        // With writeStepsBox checked the robot posts its steps, which the robot-sender assertion
        // below looks for.
        edit.writeStepsBox.IsChecked = true;
        Press(edit, "okButton");
        await editing;
        runner.BuildCommandsArgs(task);

        await runner.StartTaskReactiveCommand.Execute(runner.DefaultStartTaskArgs).ToTask();

        var chat = runner.ActiveChatViewModel!;
        await WaitUntilAsync(() => chat.Messages.Any(m => m.TextMessage == string.Format(Resources.MessagesManager_RobotFinished, task.DisplayName)), 60);
        // The licence handler refuses every licence, so the chat is expected to carry the message
        // for no licence.
        Assert.Contains(chat.Messages, m => m.TextMessage == string.Format(Resources.MessagesManager_LicenseNone, task.DisplayName));
        Assert.Contains(chat.Messages, m => m.SenderType == MessageSenderType.Robot && m.TextMessage.Contains("2. i = i + 1"));
        // Exactly one launch record is expected for this single run.
        Assert.Single(Directory.GetFiles(task.Paths.LaunchesFolder, "*.json"));
        Assert.Equal(TaskStatus.Complete, task.Contact.Launches.Last().Status);
    }

    [AvaloniaFact]
    public async Task A_zipped_project_is_added_with_its_parameters_and_runs()
    {
        using var host = new RunnerHost();
        var runner = host.ViewModel;
        await WaitUntilAsync(() => runner.Contacts.Count > 0);
        var before = runner.Contacts.OfType<LocalTaskContactViewModel>().ToList();
        var zip = Path.Combine(Directory.CreateTempSubdirectory("runner-zip-").FullName, "Zipped.zip");
        // CreateFromDirectory leaves out the base folder, so the sample's files sit at the
        // archive's root.
        System.IO.Compression.ZipFile.CreateFromDirectory(Path.Combine(AppContext.BaseDirectory, "samples", "Greeting"), zip);

        runner.DragDropLocalProjectReactiveCommand.Execute(zip).Subscribe();
        await WaitUntilAsync(() => runner.Contacts.OfType<LocalTaskContactViewModel>().Count() > before.Count);
        var task = runner.Contacts.OfType<LocalTaskContactViewModel>().Except(before).Single();
        host.Window.contactsList.SelectedItem = task;
        await WaitUntilAsync(() => runner.ActiveChatViewModel?.ContactGuid == task.ContactGuid && runner.ActiveChatViewModel.IsInitialized);
        await Task.Delay(1000);

        // The parameters must have been read from inside the archive before the run.
        Assert.True(task.HasParameters);
        await RunToTheEndAsync(runner, task);
        Assert.True(Shows(runner.ActiveChatViewModel!, "Hello, World! See you on 2026-12-24."));
    }

    [AvaloniaFact]
    public async Task A_robot_that_fails_is_reported_with_its_error_and_its_launch_is_marked_failed()
    {
        var folder = Directory.CreateTempSubdirectory("runner-failing-").FullName;
        // The only step divides 1 by the parameter zero, whose default is 0, so the run throws at
        // its first step.
        File.WriteAllText(Path.Combine(folder, "Main.pix"), """
            { "Namespaces": [], "Parameters": [ { "Name": "zero", "Type": "System.Int32", "DefaultValueExpression": "0" } ],
              "Steps": [ { "Kind": "Set", "Variable": "zero", "Expression": "1 / zero" } ] }
            """);
        // The project file lists Main.pix as its main file; the folder is then added through its
        // rooted path.
        File.WriteAllText(Path.Combine(folder, "Divide.pixproj"), """{ "Name": "Divide", "FormatVersion": 1, "Files": [ { "Path": "Main.pix", "IsMain": true } ] }""");
        using var host = new RunnerHost();
        var runner = host.ViewModel;
        var task = await AddAndSelectAsync(host, folder);
        var chat = runner.ActiveChatViewModel!;

        runner.BuildCommandsArgs(task);
        await runner.StartTaskReactiveCommand.Execute(runner.DefaultStartTaskArgs).ToTask();

        // The exception message names the task; the error text itself is checked on the next line.
        await WaitUntilAsync(() => Shows(chat, string.Format(Resources.ChatMessageBuilder_RobotException, task.DisplayName)), 60);
        Assert.True(Shows(chat, "divide by zero"));
        Assert.Equal(TaskStatus.Failed, task.TaskStatus);
        Assert.Equal(TaskStatus.Failed, task.Contact.Launches.Last().Status);
    }

    [AvaloniaFact]
    public async Task A_robots_input_box_is_answered_in_the_chat_and_a_waiting_robot_can_be_stopped()
    {
        using var host = new RunnerHost();
        var runner = host.ViewModel;
        var task = await AddAndSelectAsync(host, "Prompts");
        var chat = runner.ActiveChatViewModel!;
        // This local Shows hides the static helper and always reads this test's chat.
        bool Shows(string text) => chat.Messages.Any(m => m.TextMessage.Contains(text));

        runner.BuildCommandsArgs(task);
        await runner.StartTaskReactiveCommand.Execute(runner.DefaultStartTaskArgs).ToTask();
        await WaitUntilAsync(() => Shows("What is your name?"), 60);
        // The robot is waiting for input here, so no finish message may have appeared yet.
        Assert.False(Shows(string.Format(Resources.MessagesManager_RobotFinished, task.DisplayName)));
        // Sending into the chat answers the robot's pending input box, after which the robot
        // finishes.
        await runner.SendMessageToChatReactiveCommand.Execute("Ann").ToTask();
        await WaitUntilAsync(() => Shows(string.Format(Resources.MessagesManager_RobotFinished, task.DisplayName)), 60);

        // Counting the prompts so far lets the wait spot the second run's prompt, so the stop
        // below hits a robot that is waiting for input.
        var asked = chat.Messages.Count(m => m.TextMessage.Contains("What is your name?"));
        runner.BuildCommandsArgs(task);
        await runner.StartTaskReactiveCommand.Execute(runner.DefaultStartTaskArgs).ToTask();
        await WaitUntilAsync(() => chat.Messages.Count(m => m.TextMessage.Contains("What is your name?")) > asked, 60);
        runner.BuildCommandsArgs(task);
        await runner.StopTaskReactiveCommand.Execute(runner.DefaultStopTaskArgs).ToTask();
        await WaitUntilAsync(() => Shows(string.Format(Resources.MessagesManager_RobotStopped, task.DisplayName)), 60);
    }

    [AvaloniaFact]
    public async Task The_parameters_window_lists_the_evaluated_defaults_opens_before_a_start_when_marked_and_an_edited_value_is_used_by_the_next_run()
    {
        using var host = new RunnerHost();
        var runner = host.ViewModel;
        var task = await AddAndSelectAsync(host, "Greeting");
        var chat = runner.ActiveChatViewModel!;
        await RunToTheEndAsync(runner, task);
        Assert.True(Shows(chat, "Hello, World! See you on 2026-12-24."));

        // The window's command completes when the window closes, so it is kept as a task while the
        // dialog is edited.
        var shown = task.ShowPropertiesWindowCommand.Execute().ToTask();
        var dialog = await host.DialogAsync<ParametersWindow>();
        // The text boxes appear once the defaults are evaluated; this sample has two parameters,
        // so two boxes.
        await WaitUntilAsync(() => dialog.GetLogicalDescendants().OfType<TextBox>().Count() == 2);
        var values = dialog.GetLogicalDescendants().OfType<TextBox>().ToList();
        // Defaults are shown as evaluated values: the string with its quotes and the date in
        // round-trip format.
        Assert.Equal(["\"World\"", "2026-12-24T00:00:00.0000000"], values.Select(v => v.Text));
        values[0].Text = "Ann";
        // Checking isStartupBox marks the window to open before each start.
        dialog.isStartupBox.IsChecked = true;
        Press(dialog, "saveButton");
        await shown;

        // Marked so, the window opens before the start, and the run waits for it.
        var run = RunToTheEndAsync(runner, task);
        // The run was started without awaiting; saving the window that opened lets the start go
        // on.
        Press(await host.DialogAsync<ParametersWindow>(), "saveButton");
        await run;
        Assert.True(Shows(chat, "Hello, Ann! See you on 2026-12-24."));
    }

    [AvaloniaFact]
    public async Task Chat_commands_start_and_stop_a_named_robot_the_runner_answers_a_greeting_and_other_text_stays_a_message()
    {
        using var host = new RunnerHost();
        var runner = host.ViewModel;
        var task = await AddAndSelectAsync(host, "Prompts", "Asker");
        // Chat commands are said in the Runner's own chat, so its contact is selected instead of
        // the task.
        host.Window.contactsList.SelectedItem = runner.Contacts.OfType<RunnerContactViewModel>().Single();
        await WaitUntilAsync(() => runner.ActiveChatViewModel?.ContactGuid == runner.Contacts[0].ContactGuid && runner.ActiveChatViewModel.IsInitialized);
        var chat = runner.ActiveChatViewModel!;
        // Types and clicks send as a user would, then waits until the text appears among the
        // messages added after the count taken before sending.
        async Task SayAsync(string text)
        {
            var count = chat.Messages.Count;
            host.Window.chatMessageBox.Text = text;
            host.Window.sendButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            await WaitUntilAsync(() => chat.Messages.Skip(count).Any(m => m.TextMessage == text));
        }

        await SayAsync("hello");
        // The greeting is answered by a message whose sender is the Runner.
        await WaitUntilAsync(() => chat.Messages.Last().SenderType == MessageSenderType.Runner);

        await SayAsync("Evvivio runner, start Asker");
        // The Prompts robot stops at its input box, which shows as Paused; the Runner's contact
        // stays selected.
        await WaitUntilAsync(() => task.TaskStatus == TaskStatus.Paused, 60);
        Assert.Same(runner.Contacts[0], runner.SelectedContactViewModel);

        await SayAsync("Evvivio runner, stop Asker");
        await WaitUntilAsync(() => task.TaskStatus == TaskStatus.Canceled, 60);
        // A second stop, when nothing runs, gets the not-running answer.
        await SayAsync("Evvivio runner, stop Asker");
        await WaitUntilAsync(() => Shows(chat, $"The robot of \"{task.DisplayName}\" is not running."));

        var messages = chat.Messages.Count;
        // Without the call phrase the text stays a plain message: after a one-second pause exactly
        // one message was added and the task is not running.
        await SayAsync("start Asker");
        await Task.Delay(1000);
        Assert.Equal("start Asker", chat.Messages.Last().TextMessage);
        Assert.Equal(messages + 1, chat.Messages.Count);
        Assert.NotEqual(TaskStatus.Running, task.TaskStatus);

        // Said in the task's own chat, the start command hides the open commands panel.
        host.Window.contactsList.SelectedItem = task;
        await WaitUntilAsync(() => runner.ActiveChatViewModel?.ContactGuid == task.ContactGuid && runner.ActiveChatViewModel.IsInitialized);
        // The panel is opened first so that the start below can be seen to hide it.
        await runner.ShowCommandsPanelReactiveCommand.Execute().ToTask();
        // In the task's own chat the phrase alone, with no name, starts this task.
        host.Window.chatMessageBox.Text = "Evvivio runner, start";
        host.Window.sendButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        await WaitUntilAsync(() => task.TaskStatus == TaskStatus.Paused, 60);
        await WaitUntilAsync(() => !runner.IsVisibleCommandsPanel);
        // The paused robot is stopped before the host is disposed at the end of the test.
        runner.BuildCommandsArgs(task);
        await runner.StopTaskReactiveCommand.Execute(runner.DefaultStopTaskArgs).ToTask();
        await WaitUntilAsync(() => task.TaskStatus == TaskStatus.Canceled, 60);
    }
}
