/*
 * Drives the Studio without a screen through its view models and views. Each test first points the
 * data-folder environment variable at a fresh temporary folder, then loads the settings from there
 * and builds the view-model services with StudioServices. From those it resolves MainViewModel and
 * moves through its router commands, checking the screens, windows and files that result. Click
 * and OwnedAsync act as the user, pressing a button and finding the box that opens over a window.
 * The variable is process-wide, so the class sits in the Studio settings collection, whose tests
 * xUnit does not run in parallel with each other.
 */
using System.Reactive.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using BR.Engine;
using BR.Logic;
using BR.Engine.Helper;
using Evvivio.Activities.Metadata;
using Studio.Project;
using Studio.DragDrop;
using Avalonia.Styling;
using Microsoft.Extensions.DependencyInjection;
using ReactiveUI;
using Studio;
using Studio.Assistive;
using Studio.Controls;
using Studio.Localization;
using Studio.Settings;
using Studio.ViewModels;
using Studio.ViewModels.ProjectScreen;
using Studio.ViewModels.ProjectScreen.Panels;
using Studio.ViewModels.SettingsScreen;
using Studio.Views;
using Studio.Views.ProjectScreen;
using Studio.Views.SettingsScreen;
using Avalonia.VisualTree;
using Dock.Model.Avalonia.Controls;

using Tests.Runner;

namespace Tests.Studio;

/// <summary>The Studio's screens, shown by its main view model as its start-up joins them.</summary>
[Collection("Studio settings")]
public class StudioScreenTests
{
    [AvaloniaFact]
    public async Task The_main_window_opens_on_the_project_screen_with_its_docked_panels()
    {
        // A folder of its own keeps the settings this test loads apart from those the other tests
        // write and save.
        Environment.SetEnvironmentVariable("EVVIVIO_STUDIO_DATA_DIR", Directory.CreateTempSubdirectory("studio-main-").FullName);
        // As the Studio's start-up registers its views, and its App.axaml the dock's theme.
        Splat.Locator.CurrentMutable.RegisterViewsForViewModels(typeof(App).Assembly);
        // The dock theme is added only when none is there, because Application.Current is shared
        // by every headless test in the run and a second copy would stack its styles.
        if (!Application.Current!.Styles.OfType<Dock.Avalonia.Themes.Fluent.DockFluentTheme>().Any())
        {
            Application.Current.Styles.Add(new Dock.Avalonia.Themes.Fluent.DockFluentTheme());
        }
        // The boolean is ignored, since the out value can be used either way; the settings-file
        // test shows an object comes out even when loading fails.
        ApplicationSettings.TryLoad(out var settings);
        var services = StudioServices(settings);
        // The view model is set before Show, so the window's routed content resolves its screen
        // through the views registered above.
        var window = new MainWindow { ViewModel = services.GetRequiredService<MainViewModel>() };
        window.Show();

        ProjectScreenView? screen = null;
        // The wait accepts only the ProjectScreenView whose ActivitiesTool already has a Tag, so
        // the Tag checks below never run against tools that exist but are not yet bound. The
        // assignment inside the predicate keeps that view for them.
        await RunnerHost.WaitUntilAsync(() => (screen = window.GetVisualDescendants().OfType<ProjectScreenView>()
            .FirstOrDefault(v => NameScope.GetNameScope(v)?.Find<StudioDockTool>("ActivitiesTool")?.Tag is not null)) is not null);
        // Tool names are looked up in the screen's own name scope rather than the window's,
        // because that is where these dock tools are found.
        var names = NameScope.GetNameScope(screen!)!;
        var project = Assert.IsType<ProjectScreenViewModel>(screen!.ViewModel);
        // Each tool's Tag must be the very panel view model instance the screen view model holds,
        // not an equal copy, hence Assert.Same.
        Assert.Same(project.ActivityPanelViewModel, names.Find<StudioDockTool>("ActivitiesTool")!.Tag);
        Assert.Same(project.ProjectTreePanelViewModel, names.Find<StudioDockTool>("ProjectTool")!.Tag);
        Assert.Same(project.StepPropertiesPanelViewModel, names.Find<StudioDockTool>("StepPropertiesTool")!.Tag);
        // The context and watch panels wait for a paused run.
        var bottom = names.Find<ToolDock>("BottomToolDock")!;
        Assert.DoesNotContain(names.Find<StudioDockTool>("ContextTool"), bottom.VisibleDockables!);
        Assert.Contains(names.Find<StudioDockTool>("LogsTool"), bottom.VisibleDockables!);
        // Waiting on the localized activities title, visible through all its ancestors, checks
        // that the panels are actually laid out and not only created.
        await RunnerHost.WaitUntilAsync(() => window.GetVisualDescendants().OfType<TextBlock>()
            .Any(t => t.Text == UIElements.ProjectWindow_TitleActivities && t.IsEffectivelyVisible));
        window.Close();
    }

    [AvaloniaFact]
    public async Task The_settings_screen_saves_and_applies_a_setting_and_goes_back_to_the_previous_screen()
    {
        Environment.SetEnvironmentVariable("EVVIVIO_STUDIO_DATA_DIR", Directory.CreateTempSubdirectory("studio-settings-").FullName);
        // As the Studio's App.axaml merges them: the settings screen builds itself from them.
        Application.Current!.Resources.MergedDictionaries.Add(new UiKitResources());
        ApplicationSettings.TryLoad(out var settings);
        var services = StudioServices(settings);
        var main = services.GetRequiredService<MainViewModel>();

        // About is shown first so the router has a screen to go back to, and
        // ReturnToPreviousScreen is expected to land on it.
        await main.ShowAboutCommand.Execute().ToTask();
        await main.ShowSettingsCommand.Execute().ToTask();
        // ShowSettingsCommand makes the settings screen the router's current view model, which the
        // window below then binds.
        var screen = Assert.IsType<SettingsScreenViewModel>(main.Router.GetCurrentViewModel());
        var window = new Window { Content = new SettingsScreenView { ViewModel = screen } };
        window.Show();

        // No save command is run: the file is read back and the theme checked right after the
        // setters. So each property must save and apply as it changes.
        screen.EnableAutoSave = true;
        screen.AppTheme = AppTheme.Dark;
        ApplicationSettings.TryLoad(out var saved);
        Assert.True(saved.EnableAutoSave);
        // AppTheme.Dark shows up as Avalonia's ThemeVariant.Dark on the running application.
        Assert.Equal(ThemeVariant.Dark, Application.Current.RequestedThemeVariant);

        await screen.ReturnToPreviousScreen.Execute().ToTask();
        Assert.IsType<AboutProductViewModel>(main.Router.GetCurrentViewModel());
        // The theme variant is put back because the application object is shared with the other
        // headless tests.
        Application.Current.RequestedThemeVariant = ThemeVariant.Default;
        window.Close();
    }

    [AvaloniaFact]
    public async Task About_shows_the_demo_mode_keeps_it_after_a_refused_licence_file_deletes_that_file_and_exports_the_logs()
    {
        var data = Directory.CreateTempSubdirectory("studio-about-").FullName;
        Environment.SetEnvironmentVariable("EVVIVIO_STUDIO_DATA_DIR", data);
        Application.Current!.Resources.MergedDictionaries.Add(new UiKitResources());
        // Any licence left at the licence path is removed first, so About opens in demo mode.
        File.Delete(Validate.LicensePath);
        ApplicationSettings.TryLoad(out var settings);
        var main = StudioServices(settings).GetRequiredService<MainViewModel>();
        await main.ShowAboutCommand.Execute().ToTask();
        var about = Assert.IsType<AboutProductViewModel>(main.Router.GetCurrentViewModel());
        var view = new AboutProductView { ViewModel = about };
        var window = new Window { Content = view };
        window.Show();
        // With no licence file, the label must read the demo-mode text and the delete button must
        // stay hidden.
        await RunnerHost.WaitUntilAsync(() => view.FindControl<TextBlock>("LicenseContentTextBlock")!.Text == UIElements.AboutWindow_LicenseContentLabel_DemoMode);
        Assert.False(view.FindControl<Control>("LicenseDeleteButton")!.IsVisible);

        // LicenseAddButton opens an ActivationWindow owned by this window, which is where the wait
        // looks for it.
        Click(view.FindControl<Button>("LicenseAddButton")!);
        await RunnerHost.WaitUntilAsync(() => window.OwnedWindows.OfType<ActivationWindow>().Any());
        var activation = window.OwnedWindows.OfType<ActivationWindow>().Single();
        // The licence path is set only after the UID box shows the machine fingerprint, so the
        // window has finished filling in before the test changes it.
        await RunnerHost.WaitUntilAsync(() => activation.FindControl<TextBox>("UidTextBox")!.Text == MachineFingerprint.Get());
        var file = Path.Combine(Directory.CreateTempSubdirectory("studio-licence-").FullName, "studio.lic");
        // This content cannot pass as a licence, so activation is refused.
        File.WriteAllText(file, "not a licence");
        activation.ViewModel!.LicenseFilePath = file;
        Click(activation.FindControl<Button>("ActivateButton")!);
        // After the refused activation the delete button appears, so a licence file is present,
        // yet the label still reads demo mode.
        await RunnerHost.WaitUntilAsync(() => view.FindControl<Control>("LicenseDeleteButton")!.IsVisible);
        Assert.Equal(UIElements.AboutWindow_LicenseContentLabel_DemoMode, view.FindControl<TextBlock>("LicenseContentTextBlock")!.Text);

        Click(view.FindControl<Button>("LicenseDeleteButton")!);
        // Deleting opens two boxes in turn: a question answered Yes, then a notice closed with OK.
        // OwnedAsync takes each box as it becomes visible.
        RunnerHost.Press(await OwnedAsync(window), "Yes");
        RunnerHost.Press(await OwnedAsync(window), "OK");
        await RunnerHost.WaitUntilAsync(() => !view.FindControl<Control>("LicenseDeleteButton")!.IsVisible);
        // Only once both boxes are answered and the button hides must the file be gone from the
        // licence path.
        Assert.False(File.Exists(Validate.LicensePath));

        // The logs go to the file the save dialog gives.
        Directory.CreateDirectory(Path.Combine(data, "logs"));
        // A log file is written under the data folder's logs directory so the export has something
        // to pack.
        File.WriteAllText(Path.Combine(data, "logs", "studio.log"), "started");
        var export = Path.Combine(Path.GetDirectoryName(file)!, "logs.zip");
        // The handler answers the save dialog with the export path instead of showing one.
        // Disposing the registration after the command keeps it from answering later dialogs.
        using (about.ShowSaveFileDialogInteraction.RegisterHandler(context => context.SetOutput(export)))
        {
            await about.UnloadingLogsCommand.Execute().ToTask();
        }

        // The export must be a zip archive holding an entry named studio.log.
        using var zip = System.IO.Compression.ZipFile.OpenRead(export);
        Assert.Contains(zip.Entries, entry => entry.Name == "studio.log");
        window.Close();
    }

    [Fact]
    public void The_settings_file_is_read_by_name_with_unknown_or_damaged_values_replaced_by_the_defaults_and_saved_back()
    {
        var data = Directory.CreateTempSubdirectory("studio-settings-file-").FullName;
        Environment.SetEnvironmentVariable("EVVIVIO_STUDIO_DATA_DIR", data);
        // TryLoad reads settings.json from the data folder set just above.
        var file = Path.Combine(data, "settings.json");

        // Enum values written as their names are read back as those members.
        File.WriteAllText(file, """{ "Language": "RUSSIAN", "AppTheme": "Dark" }""");
        Assert.True(ApplicationSettings.TryLoad(out var named));
        // The start-up takes the language as a Windows culture number.
        Assert.Equal("ru-RU", new System.Globalization.CultureInfo((int)named.Language).Name);
        Assert.Equal(AppTheme.Dark, named.AppTheme);

        // Numbers the enums do not define, here 7 and 9, come back as the defaults of a new
        // ApplicationSettings, while TryLoad still reports success.
        File.WriteAllText(file, """{ "Language": 7, "AppTheme": 9 }""");
        Assert.True(ApplicationSettings.TryLoad(out var unknown));
        Assert.Equal(new ApplicationSettings().Language, unknown.Language);
        Assert.Equal(new ApplicationSettings().AppTheme, unknown.AppTheme);

        // Text that is not JSON makes TryLoad return false, yet its out object can still be
        // changed and saved. The save overwrites the damaged file, so the next load succeeds and
        // keeps SPANISH.
        File.WriteAllText(file, "{ damaged");
        Assert.False(ApplicationSettings.TryLoad(out var damaged));
        damaged.Language = Language.SPANISH;
        damaged.Save();
        Assert.True(ApplicationSettings.TryLoad(out var saved));
        Assert.Equal(Language.SPANISH, saved.Language);
    }

    [Fact]
    public async Task Steps_dropped_on_a_script_move_within_it_copy_from_another_never_go_into_themselves_and_wrap_where_they_stood()
    {
        // The steps are told apart by their variable names; all share the same expression.
        static PropertySet Set(string variable) => new() { VariableName = variable, Expression = "1" };
        var (a, b, c) = (Set("a"), Set("b"), Set("c"));
        var container = StepFactory.Create(typeof(BR.Core.Base.Container));
        var script = new Script();
        // The script's top level starts as a, b, container, c.
        script.Logic.Insert(0, new AbstractStep[] { a, b, container, c }, false);
        var document = new ScriptDocumentViewModel("main.pix", script);

        // Dropping the container inside itself gives DropMode.None, so a step never goes into
        // itself.
        Assert.Equal(DropMode.None, document.CheckDropDataEligibility(new StepDropData([container], container, DropPosition.Inside, true)));
        // a comes from this script, so it is moved: it leaves the top level, which becomes b,
        // container, c, and the container becomes its parent. The document is then marked dirty.
        document.HandleDrop(new StepDropData([a], container, DropPosition.Down | DropPosition.Inside, true));
        Assert.Equal([b, container, c], script.Logic.Childs);
        Assert.Same(container, a.Parent);
        Assert.True(document.IsDirty);

        var other = new Script();
        var foreign = Set("d");
        other.Logic.Add(foreign, false);
        // A step from another script gives DropMode.Copy. Dropped Up on c, it leaves the original
        // in the other script and inserts a new PropertySet before c. That is index 2 of b,
        // container, copy, c, with the same variable name but a new Id.
        Assert.Equal(DropMode.Copy, document.CheckDropDataEligibility(new StepDropData([foreign], c, DropPosition.Up, false)));
        document.HandleDrop(new StepDropData([foreign], c, DropPosition.Up, false));
        Assert.Same(foreign, other.Logic.Childs.Single());
        var copy = Assert.IsType<PropertySet>(script.Logic.Childs[2]);
        Assert.Equal("d", copy.VariableName);
        Assert.NotEqual(foreign.Id, copy.Id);

        // EditableSteps is the selection WrapSelectedInContainer reads; b and c are chosen, with
        // the copy standing between them.
        document.EditableSteps.Clear();
        document.EditableSteps.Add(b);
        document.EditableSteps.Add(c);
        await document.WrapSelectedInContainer.Execute().ToTask();
        // The wrapper, an ExecutableStep of the Container activity, takes index 0 where b stood
        // and holds b and c in that order.
        var wrapper = Assert.IsType<ExecutableStep>(script.Logic.Childs[0]);
        Assert.Equal(typeof(BR.Core.Base.Container), wrapper.ActivityType);
        Assert.Equal([b, c], wrapper.Childs);
    }

    /// <summary>The services the Studio's view models take, as its start-up registers them, with templates in a folder of their own.</summary>
    internal static ServiceProvider StudioServices(ApplicationSettings settings)
    {
        // Each call makes a fresh templates folder, which the script and project template managers
        // share.
        var templates = Directory.CreateTempSubdirectory("studio-templates-").FullName;
        // The settings object passed in is registered as a singleton, so view models that take
        // ApplicationSettings change the same object the test loaded.
        return new ServiceCollection().AddSingleton(settings)
            .AddSingleton<IScriptTemplateManager>(new ScriptTemplateManager(templates))
            .AddSingleton<IProjectTemplateManager>(new ProjectTemplateManager(templates))
            .AddSingleton<IActivityLoader>(new ActivityLoader(new MetadataLocalDependencyStore()))
            .AddViewModels().BuildServiceProvider();
    }

    /// <summary>A user's click: the button's Click event, then its command.</summary>
    private static void Click(Button button)
    {
        // A raised ClickEvent reaches the Click handlers; the command, if any, is then run by hand
        // with the button's parameter, so buttons wired either way respond.
        button.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        button.Command?.Execute(button.CommandParameter);
    }

    /// <summary>The box the window shows now, once it is open.</summary>
    private static async Task<Window> OwnedAsync(Window owner)
    {
        // Only visible owned windows count, and the last visible one in the list is returned.
        await RunnerHost.WaitUntilAsync(() => owner.OwnedWindows.Any(x => x.IsVisible));
        return owner.OwnedWindows.Last(x => x.IsVisible);
    }
}
