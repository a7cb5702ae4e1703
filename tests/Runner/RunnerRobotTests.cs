using System.Reactive.Threading.Tasks;
using Avalonia.Headless.XUnit;
using Runner.Core.Localization;
using Runner.Core.ViewModels.Contacts.Tasks;
using static Tests.Runner.RunnerHost;

namespace Tests.Runner;

/// <summary>Robots run from the Runner's window.</summary>
[Collection("Runner")]
public class RunnerRobotTests
{
    private static async Task<LocalTaskContactViewModel> AddAndSelectAsync(RunnerHost host, string sample)
    {
        var runner = host.ViewModel;
        await WaitUntilAsync(() => runner.Contacts.Count > 0);
        var before = runner.Contacts.OfType<LocalTaskContactViewModel>().ToList();
        var folder = Directory.CreateTempSubdirectory("runner-robot-").FullName;
        foreach (var file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "samples", sample)))
        {
            File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
        }

        runner.DragDropLocalProjectReactiveCommand.Execute(Directory.GetFiles(folder, "*.pixproj").Single()).Subscribe();
        await WaitUntilAsync(() => runner.Contacts.OfType<LocalTaskContactViewModel>().Count() > before.Count);
        var task = runner.Contacts.OfType<LocalTaskContactViewModel>().Except(before).Single();
        host.Window.contactsList.SelectedItem = task;
        // The chat and the contact's parameters load on selection, as before a user's click.
        await WaitUntilAsync(() => runner.ActiveChatViewModel?.ContactGuid == task.ContactGuid && runner.ActiveChatViewModel.IsInitialized);
        await Task.Delay(1000);
        return task;
    }

    [AvaloniaFact]
    public async Task A_local_project_runs_with_the_licence_message_reports_its_finish_and_writes_a_launch_record()
    {
        using var host = new RunnerHost();
        var runner = host.ViewModel;
        var task = await AddAndSelectAsync(host, "Example");
        runner.BuildCommandsArgs(task);

        await runner.StartTaskReactiveCommand.Execute(runner.DefaultStartTaskArgs).ToTask();

        var chat = runner.ActiveChatViewModel!;
        await WaitUntilAsync(() => chat.Messages.Any(m => m.TextMessage == string.Format(Resources.MessagesManager_RobotFinished, task.DisplayName)), 60);
        Assert.Contains(chat.Messages, m => m.TextMessage == string.Format(Resources.MessagesManager_LicenseNone, task.DisplayName));
        Assert.Single(Directory.GetFiles(task.Paths.LaunchesFolder, "*.json"));
        Assert.Equal(TaskStatus.Complete, task.Contact.Launches.Last().Status);
    }
}
