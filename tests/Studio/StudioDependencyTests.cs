/*
 * Drives the Studio's Project panel tools on Avalonia's headless platform. StartMasterAsync builds
 * NuGet packages into a folder, serves them from a MasterStandIn with one user, and points the
 * Studio at it through UserConnection's address variable. OpenProjectAsync sets fresh data and
 * package folders through environment variables, copies the example project with a chosen
 * packages.config, and opens it in a project screen. OpenAsync and PressAsync click buttons the
 * way a user would, and References reads packages.config back for the checks.
 */
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Text;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using BR.NuGet;
using BR.Dependencies;
using MasterServer;
using Microsoft.Extensions.DependencyInjection;
using NuGet.Packaging;
using NuGet.Versioning;
using Studio.Interactions;
using Studio.MasterServer;
using Studio.Settings;
using Studio.ViewModels;
using Studio.ViewModels.ProjectScreen;
using Studio.ViewModels.ProjectScreen.Tools.DependencyManager;
using Studio.Views.ProjectScreen.Panels;
using Studio.Views.ProjectScreen.Tools.DependencyManager;
using Splat;
using Tests.Runner;

namespace Tests.Studio;

/// <summary>
/// The Project panel's tools: the dependency manager against the master stand-in's package storage, and the NuGet
/// source editor with its NuGet.Config. The master and the package folder are process-wide settings: these tests take turns.
/// </summary>
[Collection("Studio settings")]
public class StudioDependencyTests
{
    [AvaloniaFact]
    public async Task The_dependency_manager_lists_the_project_packages_downloads_a_storage_version_into_the_project_and_removes_it()
    {
        // Storage holds two versions of Robot.Steps and one of Mail.Steps.
        await using var master = await StartMasterAsync(("Robot.Steps", "1.0.0"), ("Robot.Steps", "1.2.0"), ("Mail.Steps", "2.0.0"));
        // The project starts with one package that the storage does not have.
        var (screen, project) = await OpenProjectAsync("""<package id="Old.Steps" version="0.5.0" targetFramework="net10.0" />""");
        var (window, view) = await OpenAsync<DependencyManagerView>(screen, "DependencyManagerButton");
        var manager = view.ViewModel!;
        Assert.Equal("Old.Steps", Assert.Single(manager.Dependencies).Name);

        await PressAsync(view, "btnUpdate");
        // Three entries after the update: the project's own package and the two ids in storage.
        await RunnerHost.WaitUntilAsync(() => manager.Dependencies.Count == 3 && !manager.IsBusy);
        var list = view.FindControl<ListBox>("DependenciesListBox")!;
        list.SelectedItem = manager.Dependencies.Single(d => d.Name == "Robot.Steps");
        // The description is the one StartMasterAsync gave the newest version, which is selected
        // first.
        Assert.Equal("Robot.Steps 1.2.0 package", view.FindControl<TextBlock>("tbDescrSelected")!.Text);
        Assert.Equal(NuGetVersion.Parse("1.2.0"), manager.SelectedVersion);
        // Index 1 selects version 1.0.0, as the packages.config check below confirms.
        view.FindControl<ComboBox>("cmbVersionSelected")!.SelectedIndex = 1;
        await manager.DownloadDependencyFromMaster.Execute().ToTask();

        var robot = manager.Dependencies.Single(d => d.Name == "Robot.Steps");
        Assert.True(robot.IsCurrentProject && robot.IsLoaded);
        Assert.Equal(["Old.Steps 0.5.0", "Robot.Steps 1.0.0"], References(project));
        var packages = new LocalDependencyFolderFactory(new System.IO.Abstractions.FileSystem()).GetPackagesFolder();
        // The package is extracted under its lower-case id and version inside the test's own
        // package folder.
        Assert.True(File.Exists(Path.Combine(packages, "robot.steps", "1.0.0", "robot.steps.nuspec")));

        // Removing drops the package from packages.config, but the entry stays in the list and is
        // no longer marked as the project's.
        await robot.RemoveCommand.Execute().ToTask();
        Assert.Equal(["Old.Steps 0.5.0"], References(project));
        Assert.False(robot.IsCurrentProject);
        window.Close();
    }

    [AvaloniaFact]
    public async Task The_nuget_source_editor_adds_edits_disables_and_removes_sources_and_saves_them_to_the_nuget_config()
    {
        var (screen, _) = await OpenProjectAsync("");
        // A Team source is written first; the editor removes it later in this test.
        var settings = new NuGetSettingsManager(new LocalDependencyFolderFactory(new System.IO.Abstractions.FileSystem()));
        settings.SaveSources([new NugetSource("Team", "https://team.example/v3/index.json", true, false)]);
        var (window, view) = await OpenAsync<NugetSourceManagerView>(screen, "NugetManagerButton");
        var editor = view.ViewModel!;

        await PressAsync(view, "addItemButton");
        view.FindControl<TextBox>("nameTextBox")!.Text = "Robots";
        // The folder dialog is answered with this path, and the handler is unregistered once the
        // button has been pressed.
        using (editor.OpenFolderBrowserDialogInteraction.RegisterHandler(context => context.SetOutput("/srv/robots")))
        {
            await PressAsync(view, "selectPathButton");
        }

        editor.NugetSources.Single(s => s.Name == "Robots").IsEnabled = false;
        editor.SelectedNugetSource = editor.NugetSources.Single(s => s.Name == "Team");
        await PressAsync(view, "removeItemButton");
        await PressAsync(view, "okButton");
        // The save closes the editor window, so the test waits for it to close before reading the
        // config.
        await RunnerHost.WaitUntilAsync(() => !window.OwnedWindows.Any());

        var saved = settings.GetSources();
        // The local and feed sources come first and stay, Team is gone, and the new source is
        // saved last.
        Assert.Equal([NuGetSettingsManager.LocalSourceName, NuGetSettingsManager.FeedSourceName, "Robots"], saved.Select(s => s.Name));
        // Robots keeps the chosen path and is saved disabled.
        Assert.Equal(new NugetSource("Robots", "/srv/robots", false, false), saved[2]);
        window.Close();
    }

    [AvaloniaFact]
    public async Task A_version_already_there_is_downloaded_again_only_when_confirmed_and_a_package_the_storage_lacks_is_reported()
    {
        await using var master = await StartMasterAsync(("Robot.Steps", "1.0.0"));
        var (_, project) = await OpenProjectAsync("""<package id="Gone.Steps" version="3.0.0" targetFramework="net10.0" />""");
        // The view model is used without windows, so every interaction it raises needs a handler
        // here.
        var manager = new DependencyManagerViewModel(project);
        var asked = 0;
        var missing = 0;
        // Counts the duplicate questions and always answers No.
        manager.ErrorDuplicateInstallInteraction.RegisterHandler(context => { asked++; context.SetOutput(false); });
        manager.ErrorMaterStorageInteraction.RegisterHandler(context => { missing++; context.SetOutput(Unit.Default); });
        manager.RefreshSelectInteraction.RegisterHandler(context => context.SetOutput(Unit.Default));
        manager.UpdateSelectIndex.RegisterHandler(context => context.SetOutput(Unit.Default));

        manager.SelectedDependency = manager.Dependencies.Single();
        manager.SelectedVersion = NuGetVersion.Parse("3.0.0");
        // Gone.Steps 3.0.0 is not in storage, so the download reports it once.
        await manager.DownloadDependencyFromMaster.Execute().ToTask();
        Assert.Equal(1, missing);

        await manager.UpdateDependencyListFromMaster.Execute().ToTask();
        manager.SelectedDependency = manager.Dependencies.Single(d => d.Name == "Robot.Steps");
        manager.SelectedVersion = NuGetVersion.Parse("1.0.0");
        await manager.DownloadDependencyFromMaster.Execute().ToTask();
        // The first download of 1.0.0 finds no copy already there and asks nothing.
        Assert.Equal(0, asked);

        // The same version again is downloaded only when the user says so: here not.
        var nupkg = Path.Combine(new LocalDependencyFolderFactory(new System.IO.Abstractions.FileSystem()).GetPackagesFolder(), "robot.steps", "1.0.0", "robot.steps.1.0.0.nupkg");
        // The file is backdated, so that if it were downloaded again its write time would change.
        File.SetLastWriteTimeUtc(nupkg, new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc));
        await manager.DownloadDependencyFromMaster.Execute().ToTask();
        Assert.Equal(1, asked);
        // The year is unchanged, which shows the declined download did not rewrite the file.
        Assert.Equal(2020, File.GetLastWriteTimeUtc(nupkg).Year);

        // A package of the project that the storage lacks leaves the list when removed.
        var gone = manager.Dependencies.Single(d => d.Name == "Gone.Steps");
        await gone.RemoveCommand.Execute().ToTask();
        Assert.DoesNotContain(gone, manager.Dependencies);
        // Only the downloaded package remains in packages.config.
        Assert.Equal(["Robot.Steps 1.0.0"], References(project));
    }

    [AvaloniaFact]
    public async Task A_source_without_a_feed_address_or_full_folder_path_is_not_saved_and_the_suites_sources_stay()
    {
        // Only the folders this sets up are needed; the opened project is not used.
        await OpenProjectAsync("");
        var editor = new NugetSourceManagerViewModel();
        Exception? error = null;
        using var errors = MessageInteractions.Error.RegisterHandler(context => { error = context.Input; context.SetOutput(Unit.Default); });
        var closed = false;
        editor.CloseInteraction.RegisterHandler(context => { closed = true; context.SetOutput(Unit.Default); });

        // Remove is disabled while no source is selected.
        Assert.False(await editor.RemoveNugetSourceCommand.CanExecute.FirstAsync());
        await editor.AddNugetSourceCommand.Execute().ToTask();
        // A relative folder is neither a feed address nor a full folder path.
        editor.SelectedNugetSource.Source = "relative/folder";
        // ContinueWith swallows the failed save, so the test goes on to the assertions.
        await editor.SaveNugetSourcesCommand.Execute().ToTask().ContinueWith(_ => { });
        Assert.NotNull(error);
        Assert.False(closed);
        // A new editor still lists just the two suite sources, which shows that nothing was saved.
        Assert.Equal(2, new NugetSourceManagerViewModel().NugetSources.Count);
    }

    /// <summary>A master stand-in whose storage holds the packages, which the Studio's settings point at.</summary>
    private static async Task<MasterStandIn> StartMasterAsync(params (string Id, string Version)[] packages)
    {
        var folder = Directory.CreateTempSubdirectory("studio-master-packages-").FullName;
        foreach (var (id, version) in packages)
        {
            // The description is the text the dependency manager shows for a selected package.
            var builder = new PackageBuilder { Id = id, Version = NuGetVersion.Parse(version), Description = $"{id} {version} package" };
            builder.Authors.Add("Evvivio");
            builder.Owners.Add("Evvivio Ltd");
            // NuGet's PackageBuilder refuses to save a package with no files and no dependencies,
            // so each package gets one small file.
            builder.Files.Add(new PhysicalPackageFile(new MemoryStream(Encoding.UTF8.GetBytes(id))) { TargetPath = "tools/readme.txt" });
            // The files are named id.version.nupkg in the folder that MasterStandIn serves.
            using var file = File.Create(Path.Combine(folder, $"{id}.{version}.nupkg"));
            builder.Save(file);
        }

        var options = new MasterStandInOptions();
        options.Users.Add(("studio", "secret"));
        options.PackageFolders.Add(folder);
        var master = await MasterStandIn.StartAsync(options);
        // The address is built from the started server's authority, so the Studio reaches this
        // particular master.
        Environment.SetEnvironmentVariable(UserConnection.AddressVariable, $"http://studio:secret@{master.Address.Authority}/");
        return master;
    }

    /// <summary>The example project, with these packages in its packages.config, open in a project screen; a package folder of its own.</summary>
    private static async Task<(ProjectScreenViewModel Screen, string Folder)> OpenProjectAsync(string packages)
    {
        // The Runner's test host sets its own package folder when first used: before this one.
        _ = RunnerHost.DataFolder;
        // The data and package folders are new on every call, so each test starts with empty
        // storage.
        Environment.SetEnvironmentVariable("EVVIVIO_STUDIO_DATA_DIR", Directory.CreateTempSubdirectory("studio-dependencies-").FullName);
        Environment.SetEnvironmentVariable(LocalDependencyFolderFactory.PackagesDirVariable, Directory.CreateTempSubdirectory("studio-packages-").FullName);
        var folder = Directory.CreateTempSubdirectory("studio-dependency-project-").FullName;
        foreach (var file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "samples", "Example")))
        {
            File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
        }

        // The given package elements go inside the packages root; an empty string gives a project
        // with no packages.
        File.WriteAllText(Path.Combine(folder, "packages.config"), $"<packages>{packages}</packages>");
        // The settings are loaded only now, after the folders above are set.
        ApplicationSettings.TryLoad(out var settings);
        var screen = StudioScreenTests.StudioServices(settings).GetRequiredService<MainViewModel>().ProjectScreen;
        // As the Studio's start-up resolves it, over the package folder of these settings; a lazy one an earlier test
        // made over a resolver without the folder would otherwise stay.
        Locator.CurrentMutable.RegisterConstant<INuGetSettingsManager>(new NuGetSettingsManager(new LocalDependencyFolderFactory(new System.IO.Abstractions.FileSystem())));
        await screen.OpenFileAsync(Path.Combine(folder, "Example.pixproj"));
        return (screen, folder);
    }

    /// <summary>Clicks the Project panel's button and gives the tool window it opens.</summary>
    private static async Task<(Window Window, T Tool)> OpenAsync<T>(ProjectScreenViewModel screen, string button) where T : Window
    {
        // The panel is hosted in its own window, and the tools open as windows owned by it.
        var window = new Window { Content = new ProjectTreePanelView { ViewModel = screen.ProjectTreePanelViewModel } };
        window.Show();
        // The button is found by its caption, the UIElements resource named Controls_ProjectTree_
        // followed by the button name.
        var open = window.GetLogicalDescendants().OfType<Button>().Single(b => Equals(b.Content, typeof(global::Studio.Localization.UIElements)
            .GetProperty("Controls_ProjectTree_" + button)!.GetValue(null)));
        // The button's Command is bound only after the window is shown.
        await RunnerHost.WaitUntilAsync(() => open.Command is not null);
        open.Command!.Execute(null);
        await RunnerHost.WaitUntilAsync(() => window.OwnedWindows.OfType<T>().Any());
        return (window, window.OwnedWindows.OfType<T>().Single());
    }

    /// <summary>A user's click on the named button: its Click event, then its command once the window bound it.</summary>
    private static async Task PressAsync(Window window, string name)
    {
        var button = window.FindControl<Button>(name)!;
        // The test waits until the view has bound the button's command, which is then run with the
        // button's own parameter.
        await RunnerHost.WaitUntilAsync(() => button.Command is not null);
        button.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        button.Command!.Execute(button.CommandParameter);
    }

    /// <summary>
    /// Lists each reference as id and normalized version, in the order packages.config gives them.
    /// </summary>
    private static string[] References(string project)
        => new PackagesConfigFactory(new System.IO.Abstractions.FileSystem()).Read(project)
            .Select(r => $"{r.PackageIdentity.Id} {r.PackageIdentity.Version.ToNormalizedString()}").ToArray();
}
