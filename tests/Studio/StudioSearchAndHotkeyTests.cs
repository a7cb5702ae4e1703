using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using BR.Core;
using BR.Logic;
using BR.Logic.Savers;
using Microsoft.Extensions.DependencyInjection;
using ReactiveUI;
using Splat;
using Studio;
using Studio.Controls;
using Studio.Core;
using Studio.Data.Converters;
using Studio.Settings;
using Studio.ViewModels;
using Studio.ViewModels.ProjectScreen;
using Studio.ViewModels.ProjectScreen.Panels;
using Studio.ViewModels.ProjectScreen.Tools.AdvancedSearch;
using Studio.Views;
using Studio.Views.ProjectScreen;
using Studio.Views.ProjectScreen.Panels;
using Studio.Views.ProjectScreen.Tools;
using Tests.Runner;

namespace Tests.Studio;

/// <summary>The advanced search and its results panel, and the capture of a hotkey into a step property.</summary>
[Collection("Studio settings")]
public class StudioSearchAndHotkeyTests
{
    public class HotkeyActivity : Activity
    {
        public HotkeyArguments? Keys { get; set; }

        public override void Execute(int? optionID)
        {
        }
    }

    [AvaloniaFact]
    public async Task Ctrl_F_searches_the_active_script_and_lists_the_steps_found_whose_go_to_selects_the_step()
    {
        var (window, screen) = await ShowStudioAsync();
        var document = screen.ActiveDocument!;

        window.KeyPressQwerty(PhysicalKey.F, RawInputModifiers.Control);
        await RunnerHost.WaitUntilAsync(() => window.OwnedWindows.OfType<AdvancedSearchView>().Any());
        var dialog = window.OwnedWindows.OfType<AdvancedSearchView>().Single();
        dialog.SearchText.Text = "TOTAL";
        Click(dialog.startSearchButton);

        // Case is ignored by default: the comment, the set of total, the condition on it and the two verdicts name it.
        var results = screen.SearchResultViewModel;
        await RunnerHost.WaitUntilAsync(() => results.ResultsFound == 5);
        var walker = new BR.Logic.Scripting.Base.ScriptWalker(document.Script).AllSteps;
        Assert.Equal(walker.Where(s => s.Representation.Contains("total") || s.PropertyValues.Any(v => v.Expression?.Contains("total") == true)),
            results.Steps.Select(r => r.Step));
        // The results panel comes forward with the text looked for, its title with the count.
        var panel = await WaitForAsync(() => window.GetVisualDescendants().OfType<SearchResultPanelView>().FirstOrDefault(v => v.searchTextBlock.Text == "TOTAL"));
        Assert.True(panel.IsEffectivelyVisible);
        var view = window.GetVisualDescendants().OfType<ProjectScreenView>().First(v => v.ViewModel == screen);
        Assert.Equal("Search results (5)", NameScope.GetNameScope(view)!.Find<global::Studio.Controls.StudioDockTool>("SearchResultTool")!.Title);

        // The first verdict, in the If's IfTrue: go to expands the way to its row in the list and selects it.
        var found = results.Steps[3];
        panel.stepsDataGrid.SelectedItem = found;
        panel.stepsGoToMenuItem.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
        Assert.Equal([found.Step], document.EditableSteps);
        var row = window.GetVisualDescendants().OfType<ScriptTreeView>().Single().TreeContainerFromItem(found.Step)!;
        Assert.True(((TreeViewItem)row).IsSelected && row.IsEffectivelyVisible);
        window.Close();
    }

    [AvaloniaFact]
    public async Task The_list_shows_an_if_s_branches_and_their_steps_as_a_tree_whose_rows_the_mouse_selects_and_an_activity_drops_into()
    {
        var (window, screen) = await ShowStudioAsync();
        var document = screen.ActiveDocument!;
        var view = await WaitForAsync(() => window.GetVisualDescendants().OfType<ScriptDocumentView>().FirstOrDefault(v => v.ViewModel == document));
        TreeViewItem Row(AbstractStep step) => (TreeViewItem)view.stepsView.TreeContainerFromItem(step)!;

        // The If's expander shows its IfTrue and IfFalse, the IfFalse's its step, which a click selects.
        var ifFalse = document.Script.Logic.Childs.Last().Childs[1];
        (await WaitForAsync(() => view.stepsView.TreeContainerFromItem(ifFalse.Parent!) as TreeViewItem)).IsExpanded = true;
        view.stepsView.UpdateLayout();
        Row(ifFalse).IsExpanded = true;
        view.stepsView.UpdateLayout();
        var verdict = Row(ifFalse.Childs[0]);
        var press = verdict.TranslatePoint(new Point(verdict.Bounds.Width / 2, 10), window)!.Value;
        window.MouseDown(press, MouseButton.Left);
        window.MouseUp(press, MouseButton.Left);
        Assert.Equal([ifFalse.Childs[0]], document.EditableSteps);
        // Its assignment is the link to its expression's editor.
        document.EditPropertySetExpression.RegisterHandler(context => context.SetOutput("\"few\""));
        var assignment = verdict.GetVisualDescendants().OfType<TextBlock>().First(t => t.Name == "Representation");
        var link = assignment.TranslatePoint(new Point(5, 5), window)!.Value;
        window.MouseDown(link, MouseButton.Left);
        window.MouseUp(link, MouseButton.Left);
        await RunnerHost.WaitUntilAsync(() => ((PropertySet)ifFalse.Childs[0]).Expression == "\"few\"");

        // Dropped on the middle of the IfFalse's row, an activity's step goes in it, after its step.
        var data = new DataObject();
        data.Set(ScriptDocumentView.StepDragFormat, new global::Studio.ViewModels.DragDrop.ActivityInfoDragData(typeof(BR.Core.Base.Container)));
        var middle = Row(ifFalse).TranslatePoint(new Point(Row(ifFalse).Bounds.Width / 2, Row(ifFalse).GetHeaderSize().Height / 2), view)!.Value;
        view.RaiseEvent(new DragEventArgs(DragDrop.DropEvent, data, view, middle, KeyModifiers.None));
        Assert.Equal(typeof(BR.Core.Base.Container), ((ExecutableStep)ifFalse.Childs[1]).ActivityType);
        window.Close();
    }

    [AvaloniaFact]
    public async Task A_double_click_on_a_rows_status_panel_toggles_the_steps_breakpoint_whose_mark_the_row_shows()
    {
        var (window, screen) = await ShowStudioAsync();
        var document = screen.ActiveDocument!;
        var view = await WaitForAsync(() => window.GetVisualDescendants().OfType<ScriptDocumentView>().FirstOrDefault(v => v.ViewModel == document));
        var step = document.Script.Logic.Childs[1];
        var row = await WaitForAsync(() => view.stepsView.TreeContainerFromItem(step) as TreeViewItem);
        var panel = await WaitForAsync(() => row.GetVisualDescendants().OfType<Border>().FirstOrDefault(b => b.Name == "StatusPanel"));
        var mark = panel.GetVisualDescendants().OfType<Avalonia.Controls.Shapes.Ellipse>().Single();
        void DoubleClick(Control target)
        {
            var point = target.TranslatePoint(new Point(target.Bounds.Width / 2, target.Bounds.Height / 2), window)!.Value;
            for (var i = 0; i < 2; i++)
            {
                window.MouseDown(point, MouseButton.Left);
                window.MouseUp(point, MouseButton.Left);
            }
        }

        // On the panel, beside the hidden mark: the step gets its breakpoint, kept in the saved script, and its mark.
        Assert.False(mark.IsVisible);
        DoubleClick(panel);
        Assert.Equal([step], document.EditableSteps);
        document.Save();
        Assert.Contains("\"Breakpoint\": true", File.ReadAllText(document.FilePath!));
        Assert.True(mark.IsVisible);
        // On the mark, it goes again; F9 brings it back.
        DoubleClick(mark);
        Assert.False(step.HaveBreakPoint || mark.IsVisible);
        window.KeyPressQwerty(PhysicalKey.F9, RawInputModifiers.None);
        Assert.True(step.HaveBreakPoint && mark.IsVisible);
        // With the script closed, Ctrl+W, which toggles the files' breakpoints, has nothing to do.
        screen.CloseDocument.Execute(document).Subscribe();
        Assert.Null(screen.ActiveDocument);
        window.KeyPressQwerty(PhysicalKey.W, RawInputModifiers.Control);
        Avalonia.Threading.Dispatcher.UIThread.RunJobs();
        window.Close();
    }

    [AvaloniaFact]
    public async Task The_search_matches_regular_expressions_and_case_in_the_steps_or_parameters_of_the_area_and_updates()
    {
        Environment.SetEnvironmentVariable("EVVIVIO_STUDIO_DATA_DIR", Directory.CreateTempSubdirectory("studio-search-").FullName);
        ApplicationSettings.TryLoad(out var settings);
        var screen = StudioScreenTests.StudioServices(settings).GetRequiredService<MainViewModel>().ProjectScreen;
        await screen.OpenFileAsync(SampleCopy("First.pix"));
        await screen.OpenFileAsync(SampleCopy("Second.pix"));
        // The dialog's options as the user sets them; it starts the search when its button can.
        Action<AdvancedSearchViewModel> set = _ => { };
        AdvancedSearchViewModel options = null!;
        screen.ShowSearchDialog.RegisterHandler(async context =>
        {
            set(options = context.Input);
            context.SetOutput(await options.StartSearch.CanExecute.FirstAsync().ToTask());
        });
        screen.SetActivePanelResult.RegisterHandler(context => context.SetOutput(System.Reactive.Unit.Default));
        async Task Search(Action<AdvancedSearchViewModel> setOptions)
        {
            set = setOptions;
            await screen.Search.Execute().ToTask();
        }

        // A regular expression over the parameters of the open scripts, names and types alike.
        await Search(o => (o.TextSearch, o.IsRegex, o.IsSearchInSteps, o.IsSearchInParametrs, o.ParameterSearchArea) = ("^(i|String)$", true, false, true, SearchArea.OpenScripts));
        Assert.Empty(screen.SearchResultViewModel.Steps);
        Assert.Equal(["First i", "First verdict", "Second i", "Second verdict"],
            screen.SearchResultViewModel.Parameters.Select(p => $"{p.Script.Name} {p.Parameter.Name}"));

        // Plain text with case finds nothing where the script has it only in lower case.
        await Search(o => (o.TextSearch, o.IgnoreCase) = ("Total", false));
        Assert.Equal(0, screen.SearchResultViewModel.ResultsFound);

        // An invalid pattern can't be searched; the active script's steps are searched again after a change.
        await Search(o => (o.TextSearch, o.IsRegex) = ("i < (count", true));
        Assert.False(await options.StartSearch.CanExecute.FirstAsync().ToTask());
        await Search(o => (o.TextSearch, o.IsRegex) = (@"i \+ 1", true));
        Assert.Single(screen.SearchResultViewModel.Steps);
        Assert.Equal("Second", screen.SearchResultViewModel.Steps[0].Script.Name);
        screen.ActiveDocument!.Script.Logic.Add(new PropertySet { VariableName = "j", Expression = "i + 1" }, true);
        await screen.SearchResultViewModel.Update!.Execute().ToTask();
        Assert.Equal(2, screen.SearchResultViewModel.ResultsFound);
    }

    [AvaloniaFact]
    public async Task A_hotkey_property_takes_the_keys_pressed_in_the_hotkey_reader_and_keeps_them_in_the_saved_script()
    {
        var script = new Script();
        var step = new ExecutableStep(typeof(HotkeyActivity));
        script.Logic.Add(step, false);
        var file = Path.Combine(Directory.CreateTempSubdirectory("studio-hotkey-").FullName, "keys.pix");
        var document = new ScriptDocumentViewModel(file, script);
        var panel = new StepPropertiesPanelViewModel { Document = document };
        document.EditableSteps.Add(step);
        var window = new Window { Content = new StepPropertiesPanelView { ViewModel = panel } };
        window.Show();
        await RunnerHost.WaitUntilAsync(() => panel.Properties.Count == 1);
        Assert.Equal(StepPropertyEditorKind.Hotkey, panel.Properties[0].EditorKind);
        var capture = await WaitForAsync(() => window.GetVisualDescendants().OfType<Button>().FirstOrDefault());

        // Escape closes the reader and leaves the property as it was.
        async Task<HotkeyReaderView> OpenReaderAsync()
        {
            Click(capture);
            return await WaitForAsync(() => window.OwnedWindows.OfType<HotkeyReaderView>().FirstOrDefault(r => r.IsVisible));
        }
        var reader = await OpenReaderAsync();
        reader.KeyPressQwerty(PhysicalKey.Q, RawInputModifiers.None);
        reader.KeyPressQwerty(PhysicalKey.Escape, RawInputModifiers.None);
        await RunnerHost.WaitUntilAsync(() => !reader.IsVisible);
        Assert.Null(step.GetPropertyValue(nameof(HotkeyActivity.Keys)).Value);

        reader = await OpenReaderAsync();
        reader.KeyPressQwerty(PhysicalKey.ControlLeft, RawInputModifiers.Control);
        reader.KeyPressQwerty(PhysicalKey.ShiftLeft, RawInputModifiers.Control | RawInputModifiers.Shift);
        reader.KeyPressQwerty(PhysicalKey.Digit5, RawInputModifiers.Control | RawInputModifiers.Shift);
        Assert.Equal("Ctrl + Shift + 5", reader.FindControl<TextBlock>("hotkeyTextBlock")!.Text);
        reader.KeyPressQwerty(PhysicalKey.Enter, RawInputModifiers.None);
        await RunnerHost.WaitUntilAsync(() => step.GetPropertyValue(nameof(HotkeyActivity.Keys)).Value is not null);
        Assert.True(document.IsDirty);
        Assert.Contains(window.GetVisualDescendants().OfType<TextBox>(), t => t.Text == "Ctrl + Shift + 5");

        document.Save();
        var saved = Assert.IsType<HotkeyArguments>(new FileSaver(file).ReadScript(file).Logic.Childs.Single().GetPropertyValue(nameof(HotkeyActivity.Keys)).Value);
        Assert.Equal((true, false, true, (int)Key.D5, "5"), (saved.TypeCTRL, saved.TypeALT, saved.TypeSHIFT, saved.InputKey, saved.Key));
        window.Close();

        // The hotkeys cheat-sheet shows the image the Studio's resources hold.
        var info = new HotkeysInfoWindow();
        Assert.NotNull(info.FindControl<Image>("HotKeysImage")!.Source);
    }

    /// <summary>The Studio's main window as its start-up makes it, with a copy of the example project's script open.</summary>
    private static async Task<(MainWindow Window, ProjectScreenViewModel Screen)> ShowStudioAsync()
    {
        Environment.SetEnvironmentVariable("EVVIVIO_STUDIO_DATA_DIR", Directory.CreateTempSubdirectory("studio-search-").FullName);
        // As the Studio's start-up registers its views and the platform options and settings a document's view reads,
        // and its App.axaml the dock's theme and the converters of the document's templates.
        Splat.Locator.CurrentMutable.RegisterViewsForViewModels(typeof(App).Assembly);
        if (Splat.Locator.Current.GetService<IStudioPlatformOptions>() is null)
        {
            Splat.Locator.CurrentMutable.RegisterStudioPlatformOptions();
            Splat.Locator.CurrentMutable.RegisterConstant<UI.Interfaces.IUiSettings>(ApplicationSettings.Default);
            Splat.Locator.CurrentMutable.RegisterConstant<IApplicationSettings>(ApplicationSettings.Default);
        }
        Application.Current!.Resources["CommentHeightConverter"] = new CommentHeightConverter();
        Application.Current.Resources["BoolToTextConverter"] = new BoolToTextConverter();
        Application.Current.Resources["SubstractValueConverter"] = new SubstractValueConverter();
        if (!Application.Current!.Styles.OfType<Dock.Avalonia.Themes.Fluent.DockFluentTheme>().Any())
        {
            Application.Current.Styles.Add(new Dock.Avalonia.Themes.Fluent.DockFluentTheme());
        }
        ApplicationSettings.TryLoad(out var settings);
        var window = new MainWindow { ViewModel = StudioScreenTests.StudioServices(settings).GetRequiredService<MainViewModel>() };
        window.Show();
        var screen = window.ViewModel.ProjectScreen;
        await RunnerHost.WaitUntilAsync(() => window.GetVisualDescendants().OfType<ProjectScreenView>().Any(v => v.ViewModel == screen));
        await screen.OpenFileAsync(SampleCopy("Main.pix"));
        return (window, screen);
    }

    /// <summary>A copy of the example project's script under another name, in a folder of its own.</summary>
    private static string SampleCopy(string name)
    {
        var path = Path.Combine(Directory.CreateTempSubdirectory("studio-search-").FullName, name);
        File.Copy(Path.Combine(AppContext.BaseDirectory, "samples", "Example", "Main.pix"), path);
        return path;
    }

    private static async Task<T> WaitForAsync<T>(Func<T?> find) where T : class
    {
        T? found = null;
        await RunnerHost.WaitUntilAsync(() => (found = find()) is not null);
        return found!;
    }

    /// <summary>A user's click: the button's Click event, then its command.</summary>
    private static void Click(Button button)
    {
        button.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        button.Command?.Execute(button.CommandParameter);
    }
}
