/*
 * Drives the Studio's upload of a project to a master server from start to finish. Each test
 * starts a MasterStandIn server that already holds the Greeting sample and one user, and works on
 * a fresh temporary copy of the Example sample. Some tests click through the real Avalonia
 * windows; others call the setup view models directly. Routing, binding and command availability
 * change asynchronously on the UI thread, so every step is polled with RunnerHost.WaitUntilAsync
 * rather than checked at once. These tests set process-wide environment variables, so they sit in
 * the "Studio settings" xUnit collection, whose tests xUnit runs one at a time.
 */
using System.IO.Compression;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using BR.Logic.Savers;
using MasterServer;
using Microsoft.Extensions.DependencyInjection;
using ReactiveUI;
using Studio;
using Studio.Controls;
using Studio.Interactions;
using Studio.Localization;
using Studio.MasterServer;
using Studio.Settings;
using Studio.ViewModels;
using Studio.ViewModels.Master;
using Studio.Views.Master;
using Studio.Views.ProjectScreen.Panels;
using Tests.Runner;

namespace Tests.Studio;

/// <summary>The upload of a project to the master (the stand-in), from the Project panel's menu.</summary>
[Collection("Studio settings")]
public class StudioMasterUploadTests
{
    [AvaloniaFact]
    public async Task The_project_panel_links_the_project_to_a_new_master_project_and_uploads_it()
    {
        // The `await using` keeps the server alive through the checks at the end of the test and
        // disposes it when the test returns.
        await using var master = await MasterStandIn.StartAsync(Options());
        // The Studio takes its master address, with the user and password in the URL's user-info
        // part, from this variable. The authority supplies the server's host and port, and the
        // credentials must match the user that Options registers.
        Environment.SetEnvironmentVariable(UserConnection.AddressVariable, $"http://robot:secret@{master.Address.Authority}/");
        Environment.SetEnvironmentVariable("EVVIVIO_STUDIO_DATA_DIR", Directory.CreateTempSubdirectory("studio-master-").FullName);
        // The kit's resources and the view registration let the setup window's router find and
        // style a view for each page view model. Without them, PageAsync would wait for a visible
        // page control that never appears.
        Application.Current!.Resources.MergedDictionaries.Add(new UiKitResources());
        Splat.Locator.CurrentMutable.RegisterViewsForViewModels(typeof(App).Assembly);
        // Any information message raised along the way is answered at once, so no dialog waits for
        // a user. Disposing the handler at the end of the test removes it.
        using var told = MessageInteractions.Information.RegisterHandler(c => c.SetOutput(Unit.Default));
        ApplicationSettings.TryLoad(out var settings);
        // StudioServices builds the Studio's service container from the settings just loaded; the
        // test uses only its project screen.
        var screen = StudioScreenTests.StudioServices(settings).GetRequiredService<MainViewModel>().ProjectScreen;
        var projectFile = CopyExample();
        await screen.OpenFileAsync(projectFile);
        var panel = new ProjectTreePanelView { ViewModel = screen.ProjectTreePanelViewModel };
        var window = new Window { Content = panel };
        window.Show();

        // The upload entry is located by its localized header in the context menu of the tree's
        // only ListBox. Single fails if the panel holds more or fewer list boxes, or more than one
        // such item.
        var upload = panel.GetLogicalDescendants().OfType<ListBox>().Single().ContextMenu!.Items.OfType<MenuItem>()
            .Single(m => Equals(m.Header, UIElements.Controls_ProjectTree_ContextMenu_Upload));
        // The command only becomes executable after the opened project has reached the tree, so
        // the test waits before executing it.
        await RunnerHost.WaitUntilAsync(() => upload.Command?.CanExecute(null) == true);
        upload.Command!.Execute(null);
        // The setup window opens as an owned window of the one shown here, which is why it is
        // looked up in OwnedWindows.
        await RunnerHost.WaitUntilAsync(() => window.OwnedWindows.OfType<MasterProjectSetupView>().Any());
        var setup = window.OwnedWindows.OfType<MasterProjectSetupView>().Single();
        await ClickAsync(setup, UIElements.Controls_MasterUpload_CreateNewButton);
        var creating = await PageAsync<MasterProjectCreatingViewModel>(setup);
        // The new master project's name is prefilled from the local project, which is why
        // "Example" is expected.
        Assert.Equal("Example", creating.Name);
        creating.Description = "Made by the test";
        await ClickAsync(setup, UIElements.MasterProjectCreating_Button_Create);
        var uploading = await PageAsync<MasterProjectUploadViewModel>(setup);
        // A project that has never been uploaded is offered 1.0.0 as its first version.
        Assert.Equal("1.0.0", uploading.NewVersion);
        await ClickAsync(setup, UIElements.Controls_MasterUpload_UploadProjectButton);
        // The setup window hides once the upload is done, which is the signal that the server can
        // be checked.
        await RunnerHost.WaitUntilAsync(() => !setup.IsVisible);

        // The master holds the version as the project's folder zipped, and the project file its link.
        var connection = new UserConnection();
        // A second, separate connection reads the server's state back, independent of the Studio's
        // own connection.
        await connection.ConnectAsync(master.Address, "robot", "secret");
        // Options seeds the Greeting sample, which the tests treat as id 1, so the only other
        // project is the one this test created.
        var project = (await connection.GetProjectsAsync()).Single(p => p.Id != 1);
        Assert.Equal(("Example", "Made by the test", "1.0.0"), (project.Name, project.Description, project.Version));
        var archive = new MemoryStream();
        await connection.DownloadVersionAsync(project.Id, "1.0.0", archive);
        Assert.Contains(new ZipArchive(archive).Entries, e => e.FullName == "Main.pix");
        Exception? error = null;
        // Reading the project file back shows that the setup wrote the master link, holding the
        // project id and uploaded version, into it.
        var link = new FileSaver(projectFile).ReadProject(ref error)!.Master!;
        Assert.Equal((project.Id, "1.0.0"), (link.Id, link.Version));
        window.Close();
    }

    [AvaloniaFact]
    public async Task A_refused_sign_in_is_told_and_no_upload_window_opens_over_it()
    {
        await using var master = await MasterStandIn.StartAsync(Options());
        // The password here differs from the one registered by Options, so the server refuses the
        // sign-in.
        Environment.SetEnvironmentVariable(UserConnection.AddressVariable, $"http://robot:wrong@{master.Address.Authority}/");
        Environment.SetEnvironmentVariable("EVVIVIO_STUDIO_DATA_DIR", Directory.CreateTempSubdirectory("studio-master-").FullName);
        ApplicationSettings.TryLoad(out var settings);
        var screen = StudioScreenTests.StudioServices(settings).GetRequiredService<MainViewModel>().ProjectScreen;
        await screen.OpenFileAsync(CopyExample());
        Exception? told = null;
        using var error = MessageInteractions.MasterProjectGetInfoError.RegisterHandler(c =>
        {
            told = c.Input;
            c.SetOutput(Unit.Default);
        });
        var opened = false;
        // The handler answers the interaction and records that it ran, since the assignment inside
        // SetOutput both sets the flag and supplies the output.
        using var setup = screen.ProjectTreePanelViewModel.ShowMasterProjectSetupInteraction.RegisterHandler(c => c.SetOutput(opened = true));

        // The command runs on the view model directly, so no window is involved.
        await screen.ProjectTreePanelViewModel.UploadToMaster.Execute();
        await RunnerHost.WaitUntilAsync(() => told is not null);
        // The 401 status can arrive wrapped in another exception, so the message of the inner
        // exception is checked when there is one.
        Assert.Contains("401", (told!.InnerException ?? told).Message);
        Assert.False(opened);
    }

    [AvaloniaFact]
    public async Task A_project_linked_to_an_existing_master_project_opens_on_its_upload_page()
    {
        await using var master = await MasterStandIn.StartAsync(Options());
        var connection = new UserConnection();
        await connection.ConnectAsync(master.Address, "robot", "secret");
        var projectFile = CopyExample();

        // Load decides which page the router shows first for this project file.
        var setup = new MasterProjectSetupViewModel(connection, projectFile, UploadMasterFormatArchive.Zip);
        await setup.Load.Execute().ToTask();
        // An unlinked project leaves the router empty, and the user picks between creating and
        // selecting.
        Assert.Null(setup.Router.GetCurrentViewModel());
        await setup.SelectProject.Execute().ToTask();
        var select = Assert.IsType<MasterProjectSelectViewModel>(setup.Router.GetCurrentViewModel());
        // The list of projects fills asynchronously; the server holds only the Greeting sample at
        // this point.
        await RunnerHost.WaitUntilAsync(() => select.Projects.Count == 1);
        select.SelectedProject = select.Projects[0];
        await select.Select.Execute().ToTask();
        // Selecting the project links the local copy to master project 1 and records the link on
        // the setup's project.
        Assert.Equal(1, setup.Project.Master!.Id);

        // Opened again, the linked project goes straight to the upload of its next version.
        var again = new MasterProjectSetupViewModel(connection, projectFile, UploadMasterFormatArchive.Zip);
        await again.Load.Execute().ToTask();
        var upload = Assert.IsType<MasterProjectUploadViewModel>(again.Router.GetCurrentViewModel());
        // The new version is proposed by raising the last component of the current one, so 1.0
        // becomes 1.1.
        Assert.Equal(("Greeting", "1.0", "1.1"), (upload.Project.Name, upload.CurrentVersion, upload.NewVersion));
    }

    [AvaloniaFact]
    public async Task A_new_version_must_read_as_a_version_above_the_current_one_and_not_below_the_last_upload()
    {
        await using var master = await MasterStandIn.StartAsync(Options());
        var connection = new UserConnection();
        await connection.ConnectAsync(master.Address, "robot", "secret");
        var setup = new MasterProjectSetupViewModel(connection, CopyExample(), UploadMasterFormatArchive.Zip);
        // Link ties the setup to the server's first project without going through the pages.
        // KeepUploadedVersion then records 1.5 as the last version uploaded.
        setup.Link((await connection.GetProjectsAsync())[0]);
        setup.KeepUploadedVersion("1.5");
        var upload = new MasterProjectUploadViewModel(setup, (await connection.GetProjectsAsync())[0], null);
        // With no current version passed, the proposal starts from the last upload: 1.5 becomes
        // 1.6.
        Assert.Equal("1.6", upload.NewVersion);

        (string Version, string? Error)[] rules =
        [
            ("1.x", UIElements.Controls_MasterUpload_InvalidVersionFormat),
            ("1.4", UIElements.Controls_MasterUpload_LowProjectVersionThanMinimum),
            ("1.6", null),
        ];
        foreach (var (version, expected) in rules)
        {
            upload.NewVersion = version;
            Assert.Equal(expected, upload.VersionError);
            // Upload can execute exactly when VersionError is null.
            Assert.Equal(expected is null, await upload.Upload.CanExecute.FirstAsync());
        }

        // Linked to a project whose current version is above the last upload.
        setup.KeepUploadedVersion("0.5");
        upload = new MasterProjectUploadViewModel(setup, (await connection.GetProjectsAsync())[0], "1.0");
        // The proposed version is not set here. It falls below the current version 1.0 that was
        // passed in, so the error reports a version lower than the current one.
        Assert.Equal(UIElements.Controls_MasterUpload_LowProjectVersionThanCurrent, upload.VersionError);
    }

    private static MasterStandInOptions Options()
    {
        // A single user, whose name and password the tests connect with.
        var options = new MasterStandInOptions { Users = { ("robot", "secret") } };
        // The Greeting sample becomes the server's existing project; the tests treat it as id 1.
        options.ProjectFolders.Add(Path.Combine(RepositoryRoot(), "samples", "Greeting"));
        return options;
    }

    /// <summary>A copy of samples/Example, the project uploaded; gives its project file.</summary>
    private static string CopyExample()
    {
        // Each call makes a new folder, so every test edits its own copy, including the master
        // link that the upload writes into the project file.
        var folder = Directory.CreateTempSubdirectory("studio-master-project-").FullName;
        // Only the top-level files of the sample are copied; subfolders are not.
        foreach (var file in Directory.GetFiles(Path.Combine(RepositoryRoot(), "samples", "Example")))
        {
            File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
        }

        // The copied sample must contain Example.pixproj, because this path is returned without
        // checking that the file exists.
        return Path.Combine(folder, "Example.pixproj");
    }

    private static string RepositoryRoot()
    {
        var folder = new DirectoryInfo(AppContext.BaseDirectory);
        // Walks up from the test binaries' folder until it finds Suite.slnx. If no ancestor holds
        // it, Parent eventually becomes null and the next check throws.
        while (!File.Exists(Path.Combine(folder.FullName, "Suite.slnx")))
        {
            folder = folder.Parent!;
        }

        return folder.FullName;
    }

    private static async Task<T> PageAsync<T>(MasterProjectSetupView setup)
    {
        // The helper requires both the routed view model and a visible control bound to it. This
        // means the page's view is actually on screen, not merely routed.
        await RunnerHost.WaitUntilAsync(() => setup.ViewModel!.Router.GetCurrentViewModel() is T
                                              && setup.GetLogicalDescendants().OfType<Control>().Any(c => c.DataContext is T && c.IsEffectivelyVisible));
        return (T)setup.ViewModel!.Router.GetCurrentViewModel()!;
    }

    /// <summary>A user's click on the window's button of that text: its Click event, then its command.</summary>
    private static async Task ClickAsync(Window window, string text)
    {
        Button? button = null;
        // A button matches only if its content equals the text, it is effectively visible, and its
        // command can run. The wait therefore also covers a page's button becoming ready, and the
        // assignment inside the lambda keeps the match.
        await RunnerHost.WaitUntilAsync(() => (button = window.GetLogicalDescendants().OfType<Button>()
            .FirstOrDefault(b => Equals(b.Content, text) && b.IsEffectivelyVisible && b.Command?.CanExecute(b.CommandParameter) == true)) is not null);
        button!.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        // Raising the Click event runs only the handlers attached to it, not the bound command, so
        // the command is executed separately.
        button.Command!.Execute(button.CommandParameter);
    }
}
