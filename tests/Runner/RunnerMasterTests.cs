/*
 * Tests the Runner's connections to a master server started in-process by MasterStandIn, driving
 * the real main window through RunnerHost. The tests cover adding a connection in the contact
 * dialog, connecting, failed logins, master projects, remote task impacts, API version gating,
 * single connection, auto-connect and a custom-contact plug-in compiled at run time. The helpers
 * chain in a fixed order: AddConnectionAsync fills and confirms the dialog and returns the new
 * contact, SelectAsync makes a contact active and builds the commands' arguments from it, and
 * ConnectAsync runs the connect command with those arguments. Tests share the Runner collection
 * and its data folder, so what one test saves is seen by the later ones.
 */
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Splat;
using MasterServer;
using Runner.Core.Contacts.Connections;
using Runner.Core.Contacts.Custom;
using Runner.Core.Localization;
using Runner.Core.Services;
using Runner.Core.Statuses;
using Runner.Core.ViewModels;
using Runner.Core.ViewModels.Contacts;
using Runner.Core.ViewModels.Contacts.Connections;
using Runner.Core.ViewModels.Contacts.Custom;
using Runner.Core.ViewModels.Contacts.Impacts;
using Runner.Core.ViewModels.Contacts.Tasks;
using Runner.Views.Dialogs;
using static Tests.Runner.RunnerHost;

namespace Tests.Runner;

/// <summary>The Runner's master connections, against the master stand-in on 127.0.0.1.</summary>
[Collection("Runner")]
public class RunnerMasterTests
{
    /// <summary>
    /// Master settings: API 2.0 unless given, one second of queue time, one user robot with
    /// password secret, one task named Nightly report, and the Greeting sample as the only project
    /// folder. The logins, task name and project name asserted below come from these values.
    /// </summary>
    private static MasterStandInOptions Options(string apiVersion = "2.0")
    {
        var options = new MasterStandInOptions { ApiVersion = apiVersion, QueueTime = TimeSpan.FromSeconds(1) };
        options.Users.Add(("robot", "secret"));
        options.Tasks.Add("Nightly report");
        options.ProjectFolders.Add(Path.Combine(AppContext.BaseDirectory, "samples", "Greeting"));
        return options;
    }

    /// <summary>Adds a master connection through the window's dialog, as a user types it.</summary>
    private static async Task<MasterConnectionContactViewModel> AddConnectionAsync(RunnerHost host, string address, string password = "secret", bool autoConnect = false)
    {
        var runner = host.ViewModel;
        // Once the contacts are loaded: the loading ends by selecting the Runner contact.
        await WaitUntilAsync(() => runner.Contacts.Count > 0);
        // The load command must also have stopped executing, so the dialog is not opened while the
        // contacts are still being loaded.
        await runner.LoadAllContactsReactiveCommand.IsExecuting.FirstAsync(x => !x).ToTask();
        // The connections present before adding let the new one be found afterwards as the single
        // one not among them; this holds even when a second connection to the same master is
        // added.
        var before = runner.Contacts.OfType<MasterConnectionContactViewModel>().ToList();
        // The add command is started first because it opens the dialog awaited next and only
        // finishes once that dialog is confirmed.
        var adding = runner.AddEvvivioMasterConnectionReactiveCommand.Execute().ToTask();
        var dialog = await host.DialogAsync<ContactEditWindow>();
        // A six-hex-character suffix keeps display names distinct when one test adds several
        // connections, e.g. "Master 3fa9c1".
        dialog.displayNameBox.Text = "Master " + Guid.NewGuid().ToString("N")[..6];
        dialog.addressBox.Text = address;
        dialog.loginBox.Text = "robot";
        dialog.passwordBox.Text = password;
        dialog.autoConnectBox.IsChecked = autoConnect;
        Press(dialog, "okButton");
        // Twenty seconds bound the wait for the add command to finish after OK.
        await adding.WaitAsync(TimeSpan.FromSeconds(20));
        return runner.Contacts.OfType<MasterConnectionContactViewModel>().Except(before).Single();
    }

    private static async Task SelectAsync(RunnerHost host, ContactViewModel contact)
    {
        // Setting the list's selection, as a click would, makes the window open that contact's
        // chat.
        host.Window.contactsList.SelectedItem = contact;
        // Both the chat's contact and its initialization are awaited, because the commands below
        // run against the active chat.
        await WaitUntilAsync(() => host.ViewModel.ActiveChatViewModel?.ContactGuid == contact.ContactGuid && host.ViewModel.ActiveChatViewModel.IsInitialized);
        // The view model's Default*Args come from this call for the selected contact, so every
        // command run below follows a SelectAsync on the right contact.
        host.ViewModel.BuildCommandsArgs(contact);
    }

    private static async Task ConnectAsync(RunnerHost host, MasterConnectionContactViewModel connection)
    {
        await SelectAsync(host, connection);
        await host.ViewModel.ConnectReactiveCommand.Execute(host.ViewModel.DefaultConnectArgs).ToTask();
    }

    /// <summary>
    /// Matches by substring over every message of the active chat, so a matching earlier message
    /// also counts.
    /// </summary>
    private static bool Shows(RunnerHost host, string text) => host.ViewModel.ActiveChatViewModel!.Messages.Any(m => m.TextMessage.Contains(text));

    [AvaloniaFact]
    public async Task A_master_connection_added_in_the_dialog_connects_and_lists_the_masters_remote_tasks()
    {
        // await using stops the master when the test ends, after the host is disposed.
        await using var master = await MasterStandIn.StartAsync(Options());
        using var host = new RunnerHost();
        var connection = await AddConnectionAsync(host, master.Address.AbsoluteUri);

        await ConnectAsync(host, connection);

        Assert.Equal(ConnectionStatus.Connected, connection.ConnectionStatus);
        // Connecting also sets the licence service's master flag.
        Assert.True(host.Get<ILicenseService>().MasterConnected);
        Assert.True(Shows(host, $"Connected to {master.Address.AbsoluteUri} as robot."));
        // The master's remote tasks appear asynchronously, as impact contacts whose
        // MasterConnectionGuid is this connection's guid.
        await WaitUntilAsync(() => host.ViewModel.Contacts.OfType<MasterTaskImpactContactViewModel>()
            .Any(x => x.Contact.MasterConnectionGuid == connection.ContactGuid && x.DisplayName.StartsWith("Nightly report")));
    }

    [AvaloniaFact]
    public async Task A_wrong_password_or_an_unreachable_master_gets_its_message_and_leaves_the_connection_idle()
    {
        await using var master = await MasterStandIn.StartAsync(Options());
        using var host = new RunnerHost();
        // The user exists on the master but the password differs.
        var wrong = await AddConnectionAsync(host, master.Address.AbsoluteUri, password: "guess");
        await ConnectAsync(host, wrong);
        Assert.True(Shows(host, "wrong login or password"));
        Assert.Equal(ConnectionStatus.NotLogged, wrong.ConnectionStatus);

        // The test expects nothing to answer at this address, so the attempt fails at connecting
        // rather than at login; both failures leave the status at NotLogged.
        var unreachable = await AddConnectionAsync(host, "http://127.0.0.1:9/");
        await ConnectAsync(host, unreachable);
        Assert.True(Shows(host, "Could not connect to http://127.0.0.1:9/"));
        Assert.Equal(ConnectionStatus.NotLogged, unreachable.ConnectionStatus);
        // Neither failure sets the licence service's master flag.
        Assert.False(host.Get<ILicenseService>().MasterConnected);
    }

    [AvaloniaFact]
    public async Task A_master_project_picked_in_the_projects_window_becomes_a_task_contact_that_runs()
    {
        await using var master = await MasterStandIn.StartAsync(Options());
        using var host = new RunnerHost();
        var runner = host.ViewModel;
        await ConnectAsync(host, await AddConnectionAsync(host, master.Address.AbsoluteUri));

        // The command is started before its window exists, since it waits for that window's
        // result.
        var picking = runner.OpenEvvivioMasterProjectsWindowReactiveCommand.Execute().ToTask();
        var window = await host.DialogAsync<MasterProjectsWindow>();
        // The projects list fills asynchronously from the master.
        await WaitUntilAsync(() => window.projectsList.ItemCount > 0);
        // Single holds because Options gives the master one project folder.
        var row = window.projectsList.Items.Cast<MasterProjectsWindow.ProjectRow>().Single();
        Assert.Equal("Greeting", row.Name);
        row.IsChecked = true;
        Press(window, "okButton");
        await picking.WaitAsync(TimeSpan.FromSeconds(20));

        // The checked project becomes a task contact that keeps the master's project name and its
        // version.
        var task = runner.Contacts.OfType<MasterTaskContactViewModel>().Single(x => x.Contact.StoredMasterProjectName == "Greeting");
        Assert.Equal("1.0", task.Contact.Version);
        await SelectAsync(host, task);
        // A one-second pause after selection before the start, as AddAndSelectAsync makes for
        // local tasks.
        await Task.Delay(1000);
        await runner.StartTaskReactiveCommand.Execute(runner.DefaultStartTaskArgs).ToTask();
        // A larger limit is passed to WaitUntilAsync for the run's output.
        await WaitUntilAsync(() => Shows(host, "Hello, World! See you on 2026-12-24."), 60);
        // The master's pool refuses, and the run goes on under the master, as its licence message says.
        Assert.True(Shows(host, string.Format(Resources.MessagesManager_LicenseMaster, task.DisplayName)));
    }

    [AvaloniaFact]
    public async Task A_remote_task_is_started_refreshed_and_cancelled_on_the_master()
    {
        await using var master = await MasterStandIn.StartAsync(Options());
        using var host = new RunnerHost();
        var runner = host.ViewModel;
        var connection = await AddConnectionAsync(host, master.Address.AbsoluteUri);
        await ConnectAsync(host, connection);
        MasterTaskImpactContactViewModel? impact = null;
        // The impact is captured inside the predicate, and the wait also requires CanStartTask, so
        // it returns only when the task can be started.
        await WaitUntilAsync(() => (impact = runner.Contacts.OfType<MasterTaskImpactContactViewModel>()
            .FirstOrDefault(x => x.Contact.MasterConnectionGuid == connection.ContactGuid)) is { CanStartTask: true });

        await SelectAsync(host, impact!);
        await runner.StartTaskImpactReactiveCommand.Execute(runner.DefaultStartTaskImpactArgs).ToTask();
        // Once started, the task first waits in the master's queue, which the chat reports.
        await WaitUntilAsync(() => impact!.TaskStatus == MasterTaskImpactStatus.Waiting);
        await WaitUntilAsync(() => Shows(host, "waits in the master's queue"));

        // The pause is longer than the one-second QueueTime from Options, so by the reload the
        // master reports the task as working.
        await Task.Delay(1500);
        // Status is refreshed only by loading tasks from the connection contact, so the connection
        // is selected again first.
        await SelectAsync(host, connection);
        await runner.LoadTasksReactiveCommand.Execute(runner.DefaultLoadTasksArgs).ToTask();
        await WaitUntilAsync(() => impact!.TaskStatus == MasterTaskImpactStatus.Working);

        await SelectAsync(host, impact!);
        // Cancelling returns the impact to Available and makes it startable again.
        await runner.StopTaskImpactReactiveCommand.Execute(runner.DefaultCancelTaskImpactArgs).ToTask();
        await WaitUntilAsync(() => impact!.TaskStatus == MasterTaskImpactStatus.Available);
        Assert.True(impact!.CanStartTask);

        // Waiting, and then missing from the master's list twice, the task is marked Removed and then goes.
        await runner.StartTaskImpactReactiveCommand.Execute(runner.DefaultStartTaskImpactArgs).ToTask();
        await WaitUntilAsync(() => impact!.TaskStatus == MasterTaskImpactStatus.Waiting);
        await runner.UpdateMasterTaskImpactContactsAsync([]);
        Assert.Equal(MasterTaskImpactStatus.Removed, impact!.Contact.MasterTaskImpactStatus);
        await runner.UpdateMasterTaskImpactContactsAsync([]);
        Assert.DoesNotContain(impact, runner.Contacts);
    }

    [AvaloniaFact]
    public async Task A_master_older_than_the_remote_task_api_connects_without_remote_tasks()
    {
        // With API 1.5 the master still accepts the connection, but no remote tasks are offered.
        await using var master = await MasterStandIn.StartAsync(Options(apiVersion: "1.5"));
        using var host = new RunnerHost();
        var connection = await AddConnectionAsync(host, master.Address.AbsoluteUri);

        await ConnectAsync(host, connection);

        Assert.Equal(ConnectionStatus.Connected, connection.ConnectionStatus);
        Assert.True(Shows(host, "The master (API 1.5) has no remote tasks."));
        Assert.DoesNotContain(host.ViewModel.Contacts.OfType<MasterTaskImpactContactViewModel>(), x => x.Contact.MasterConnectionGuid == connection.ContactGuid);
    }

    [AvaloniaFact]
    public async Task One_master_is_connected_at_a_time_a_disconnect_leaves_it_and_auto_connect_joins_it_at_start()
    {
        await using var master = await MasterStandIn.StartAsync(Options());
        // The second connection's contact is kept so it can be checked after the restart and reset
        // in finally.
        MasterConnectionContact auto;
        // This host is disposed at the end of the block, before another Runner starts on the same
        // data folder.
        using (var host = new RunnerHost())
        {
            var first = await AddConnectionAsync(host, master.Address.AbsoluteUri);
            var second = await AddConnectionAsync(host, master.Address.AbsoluteUri, autoConnect: true);
            auto = second.Contact;
            await ConnectAsync(host, first);
            // Connecting the second connection drops the first, since only one master is connected
            // at a time.
            await ConnectAsync(host, second);
            Assert.Equal(ConnectionStatus.NotLogged, first.ConnectionStatus);
            Assert.Equal(ConnectionStatus.Connected, second.ConnectionStatus);

            // Disconnect acts on the contact whose arguments were built last, the second
            // connection.
            await host.ViewModel.DisconnectReactiveCommand.Execute(host.ViewModel.DefaultDisconnectArgs).ToTask();
            Assert.Equal(ConnectionStatus.NotLogged, second.ConnectionStatus);
            Assert.False(host.Get<ILicenseService>().MasterConnected);
            // Once disconnected, no impact contact can start its task.
            Assert.All(host.ViewModel.Contacts.OfType<MasterTaskImpactContactViewModel>(), x => Assert.False(x.CanStartTask));
        }

        try
        {
            // A new Runner over the same data loads the saved auto-connect contact and connects it
            // without any command.
            using var restarted = new RunnerHost();
            await WaitUntilAsync(() => restarted.ViewModel.Contacts.OfType<MasterConnectionContactViewModel>()
                .Any(x => x.ContactGuid == auto.Guid && x.ConnectionStatus == ConnectionStatus.Connected));
        }
        finally
        {
            // The later tests' Runners start over the same data folder.
            auto.AutoConnect = false;
            // Saved through the contact service from Splat's Locator, so the stored contact no
            // longer auto-connects.
            await Locator.Current.GetService<IContactService>()!.SaveContactAsync(auto);
        }
    }

    /// <summary>A plug-in of one custom contact that answers with the text and the master it was told of.</summary>
    private static void WriteEchoPlugin(string file)
    {
        // EchoContact answers each message with its text and the connected master's address, or
        // with none when EnvironmentData or the address is null.
        var source = """
            using Runner.Core.Contacts.Custom;
            public class EchoContact : CustomContact
            {
                public EchoContact()
                {
                    DisplayStyle.DisplayName = "Echo";
                    DisplayStyle.IconLetters = "EC";
                }

                public override System.Threading.Tasks.Task Execute(CustomContactInputData inputData)
                {
                    SendMessage($"Echo: {inputData.Text} (master {EnvironmentData?.ConnectedMasterAddress ?? "none"})");
                    return System.Threading.Tasks.Task.CompletedTask;
                }
            }
            """;
        // References every assembly in the runtime's trusted-platform list, split on the path
        // separator, plus the assembly that defines CustomContact. The plug-in therefore compiles
        // against the same framework and contact types as the Runner.
        var references = ((string)AppContext.GetData("TRUSTED_PLATFORM_ASSEMBLIES")!).Split(Path.PathSeparator)
            .Append(typeof(CustomContact).Assembly.Location)
            .Select(x => MetadataReference.CreateFromFile(x));
        // Compiled as a library that Emit writes straight to the file; on failure the assertion
        // message lists every diagnostic.
        var compilation = CSharpCompilation.Create("EchoContacts", [CSharpSyntaxTree.ParseText(source)], references,
            new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));
        Directory.CreateDirectory(Path.GetDirectoryName(file)!);
        var result = compilation.Emit(file);
        Assert.True(result.Success, string.Join("\n", result.Diagnostics));
    }

    [AvaloniaFact]
    public async Task A_custom_contact_of_a_plugin_is_listed_answers_with_the_master_it_was_told_of_and_says_why_it_is_not_edited()
    {
        // The plug-in goes into the CustomContacts folder of the shared data folder before the
        // host starts, so the Runner loads it together with its contacts.
        WriteEchoPlugin(Path.Combine(DataFolder, "CustomContacts", "EchoContacts.dll"));
        await using var master = await MasterStandIn.StartAsync(Options());
        using var host = new RunnerHost();
        await ConnectAsync(host, await AddConnectionAsync(host, master.Address.AbsoluteUri));
        CustomContactViewModel? echo = null;
        // The custom contact appears asynchronously, and it is captured inside the predicate once
        // found.
        await WaitUntilAsync(() => (echo = host.ViewModel.Contacts.OfType<CustomContactViewModel>().FirstOrDefault(x => x.DisplayName == "Echo")) is not null);

        await SelectAsync(host, echo!);
        host.Window.chatMessageBox.Text = "ping";
        // Raising Click on the send button follows the same path as a user's send.
        host.Window.sendButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

        // The answer carries the address of the master connected just before, so the contact was
        // told of it.
        await WaitUntilAsync(() => Shows(host, $"Echo: ping (master {master.Address.AbsoluteUri})"));
        await host.ViewModel.EditContactReactiveCommand.Execute(echo!).ToTask();
        // Editing a custom contact is refused, and the not-editable reason is shown inside the
        // editing-error message.
        await WaitUntilAsync(() => Shows(host, string.Format(Resources.MainWindowViewModel_ContactEditingError, Resources.MainWindowViewModel_ContactNotEditable)));
    }
}
