/*
 * Drives the Studio's project screen view model as the running Studio builds it. Each test makes a
 * screen over a fresh temporary settings folder, writes script files to temporary folders and
 * opens them. Where the Studio would show a dialog, the test registers an interaction handler that
 * answers it. It then executes the screen's, panels' and document's commands and checks the files
 * on disk, the project file and the panels' lists. Screen() must come first in each test, since it
 * points the settings folder before the settings load.
 */
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.VisualTree;
using BR.Logic;
using BR.Logic.Savers;
using Microsoft.Extensions.DependencyInjection;
using ReactiveUI;
using Studio.Interactions;
using Studio.Settings;
using Studio.ViewModels;
using Studio.ViewModels.Creation;
using Studio.ViewModels.ProjectScreen;
using Studio.Views.ProjectScreen.Panels;

using Tests.Runner;

namespace Tests.Studio;

/// <summary>The project screen's files and panels, through its view models as the Studio joins them.</summary>
// The Studio reads its settings from the folder of a process-wide setting: these tests take turns.
[Collection("Studio settings")]
public class StudioDocumentTests
{
    [AvaloniaFact]
    public async Task A_project_made_with_the_wizard_opens_with_its_main_script_which_saves_as_and_renames()
    {
        // A new temporary folder serves as the wizard's location, so the project's files never
        // clash with another run's.
        var folder = Directory.CreateTempSubdirectory("studio-files-").FullName;
        var screen = Screen();
        // This handler stands for the creation dialog: it walks the dialog's router from the intro
        // page to the project page and creates the project there.
        screen.ShowFileCreationDialogInteraction.RegisterHandler(async context =>
        {
            var intro = Assert.IsType<CreationIntroPageViewModel>(context.Input.Router.GetCurrentViewModel());
            await intro.CreateProject.Execute().ToTask();
            var page = Assert.IsType<ProjectCreationPageViewModel>(context.Input.Router.GetCurrentViewModel());
            // The page's template is waited for because the test only goes on once the page has
            // chosen one.
            await RunnerHost.WaitUntilAsync(() => page.SelectedTemplate is not null);
            page.Name = "Demo";
            page.Location = folder;
            await page.CreateCommand.Execute().ToTask();
            // True reports the dialog as completed to the command that raised it.
            context.SetOutput(true);
        });

        await screen.CreateFile.Execute().ToTask();
        // The wizard places the project in a folder named after it, e.g. folder/Demo/Demo plus the
        // project extension.
        var project = Path.Combine(folder, "Demo", "Demo" + FileSaver.ProjectExtension);
        Assert.Equal(project, screen.ProjectTreePanelViewModel.ProjectFilePath);
        // A new project holds a single file, its main script, which the screen also opens as the
        // active document.
        var main = Assert.Single(screen.ProjectTreePanelViewModel.Files);
        Assert.Equal(main.FullPath, screen.ActiveDocument!.FilePath);

        // A changed script saved under another name stands for the new file; opening it again
        // finds the open document.
        screen.ActiveDocument.Script.Logic.Add(new PropertySet { VariableName = "x", Expression = "1" }, true);
        var copy = Path.Combine(folder, "Copy.pix");
        // The save dialog answers with the copy's path.
        screen.ShowFileSavingDialog.RegisterHandler(context => context.SetOutput(copy));
        await screen.SaveDocumentAs.Execute().ToTask();
        Assert.False(screen.ActiveDocument.IsDirty);
        // The copy is read back from disk, to show the step was written there and not only kept in
        // memory.
        Assert.Equal("x", Assert.IsType<PropertySet>(new FileSaver(copy).ReadScript(copy).Logic.Childs.Single()).VariableName);
        await screen.OpenFileAsync(copy);
        Assert.Single(screen.ScriptDocuments);

        // A script of the project renamed from its panel is renamed in the project file too.
        screen.ShowFileRenameDialog.RegisterHandler(context =>
        {
            context.Input.Name = "Start";
            context.SetOutput(true);
        });
        await screen.ProjectTreePanelViewModel.RenameItem.Execute(main).ToTask();
        var renamed = Path.Combine(folder, "Demo", "Start.pix");
        Assert.True(File.Exists(renamed));
        Exception? error = null;
        // ReadProject reports failure through the ref argument; the main entry's path is stored
        // relative to the project folder.
        Assert.Equal("Start.pix", new FileSaver(project).ReadProject(ref error)!.Files.Single(f => f.IsMain).Path);
        Assert.Equal(renamed, screen.ActiveDocument.FilePath);
    }

    [AvaloniaFact]
    public async Task The_activities_panel_lists_the_step_libraries_and_a_dropped_activity_becomes_a_step()
    {
        var screen = Screen();
        var activities = screen.ActivityPanelViewModel;
        // The activities of every group, flattened, with one activity from each of two libraries
        // looked for.
        var all = activities.Groups.SelectMany(g => g.Activities).Select(a => a.ActivityType).ToList();
        Assert.Contains(typeof(Activities.Web.ClickElement), all);
        Assert.Contains(typeof(Activities.Interactive.SimpleMessageBox), all);

        // The search filters the groups; every activity left must have "click" in its name, in any
        // case.
        activities.SearchText = "click";
        var found = activities.Groups.SelectMany(g => g.Activities).ToList();
        Assert.NotEmpty(found);
        Assert.All(found, a => Assert.Contains("click", a.Name, StringComparison.OrdinalIgnoreCase));

        // OpenFileAsync opens from a path, so the empty script is first saved to a file.
        var script = Path.Combine(Directory.CreateTempSubdirectory("studio-drop-").FullName, "Main.pix");
        new FileSaver(script).SaveScript(new Script(), script);
        await screen.OpenFileAsync(script);
        var document = screen.ActiveDocument!;
        // The drop data for the first activity the search found becomes the script's only step.
        document.HandleDrop(new global::Studio.DragDrop.ActivityInfoDropData(found[0].ActivityType));
        var step = Assert.IsType<ExecutableStep>(document.Script.Logic.Childs.Single());
        Assert.Equal(found[0].ActivityType, step.ActivityType);
        Assert.True(document.IsDirty);

        // Its required element is not set yet: the analysis lists it in the errors panel, whose
        // row goes to the step.
        await screen.AnalyzeProject.Execute().ToTask();
        var error = Assert.Single(screen.ErrorPanelViewModel.Exceptions);
        Assert.Contains(step.ErrorString, error.Error.Text);
        // The selection is cleared, so that selecting the step afterwards can only come from the
        // error row's command.
        document.EditableSteps.Clear();
        await error.NavigateToStep.Execute().ToTask();
        Assert.Same(step, Assert.Single(document.EditableSteps));
    }

    [AvaloniaFact]
    public async Task Cut_steps_paste_back_after_the_selection_undo_and_redo_take_each_change_and_a_step_missing_a_required_value_shows_the_error()
    {
        var screen = Screen();
        var script = Path.Combine(Directory.CreateTempSubdirectory("studio-clipboard-").FullName, "Main.pix");
        var saved = new Script();
        // Three set steps, a, b and c, saved and opened as the document.
        saved.Logic.Insert(0, new AbstractStep[]
        {
            new PropertySet { VariableName = "a", Expression = "1" },
            new PropertySet { VariableName = "b", Expression = "2" },
            new PropertySet { VariableName = "c", Expression = "3" }
        }, false);
        new FileSaver(script).SaveScript(saved, script);
        await screen.OpenFileAsync(script);
        var document = screen.ActiveDocument!;
        var steps = document.Script.Logic.Childs;

        // This field stands for the system clipboard: CopyText stores the text and
        // GetClipboardText returns it. The handlers are disposed at the test's end because
        // SystemInteractions is static.
        string? clipboard = null;
        using var copy = SystemInteractions.CopyText.RegisterHandler(context =>
        {
            clipboard = context.Input;
            context.SetOutput(Unit.Default);
        });
        using var read = SystemInteractions.GetClipboardText.RegisterHandler(context => context.SetOutput(clipboard));
        // With a selected, true makes the command cut rather than copy, leaving b and c.
        document.EditableSteps.Add(steps[0]);
        await document.CutOrCopy.Execute(true).ToTask();
        Assert.Equal(["b", "c"], steps.Cast<PropertySet>().Select(s => s.VariableName));
        // steps[1] is now c, so the paste lands after c: b, c, a.
        document.EditableSteps.Add(steps[1]);
        await document.PasteSteps.Execute().ToTask();
        Assert.Equal(["b", "c", "a"], steps.Cast<PropertySet>().Select(s => s.VariableName));

        // The toolbar's undo takes the paste, then the cut, back; redo makes the cut again.
        await screen.Undo.Execute().ToTask();
        await screen.Undo.Execute().ToTask();
        Assert.Equal(["a", "b", "c"], steps.Cast<PropertySet>().Select(s => s.VariableName));
        // The steps come back with the ids they were saved with.
        Assert.Equal(saved.Logic.Childs.Select(s => s.Id), steps.Select(s => s.Id));
        await screen.Redo.Execute().ToTask();
        Assert.Equal(["b", "c"], steps.Cast<PropertySet>().Select(s => s.VariableName));
        // After the redo the script differs from the file again.
        Assert.True(document.IsDirty);

        // A click step built with no values has errors, while a set step with an expression has
        // none.
        var click = new ExecutableStep(typeof(Activities.Web.ClickElement));
        Assert.True(click.HaveErrors);
        Assert.False(steps[0].HaveErrors);
    }

    [AvaloniaFact]
    public async Task The_variables_panel_lists_the_script_s_variables_once_and_a_rename_reaches_every_use()
    {
        var screen = Screen();
        await OpenCountAndTotalAsync(screen);
        var variables = screen.VariablesPanelViewModel;
        // total is set twice but listed once; count is the script's Int32 parameter.
        Assert.Equal(["count", "total"], variables.Variables.Select(v => v.Name));
        Assert.Equal("Int32", variables.Variables[0].TypeRepresentation);

        variables.ShowVariableRenameDialog.RegisterHandler(context =>
        {
            context.Input.NewEntityName = "n";
            context.SetOutput(true);
        });
        // The rename command acts on the selected variable, here count.
        variables.SelectedArgument = variables.Variables[0];
        await variables.RenameVariableCommand.Execute().ToTask();
        var document = screen.ActiveDocument!;
        Assert.Equal("n", document.Script.Parameters.Single().Name);
        // Both uses are rewritten: "count + 1" becomes "n + 1", "total * count" becomes "total *
        // n".
        Assert.Equal(["n + 1", "total * n"], document.Script.Logic.Childs.Cast<PropertySet>().Select(s => s.Expression));
        Assert.Equal(["n", "total"], variables.Variables.Select(v => v.Name));
        Assert.True(document.IsDirty);
    }

    [AvaloniaFact]
    public async Task The_rename_dialog_of_a_variable_counts_its_uses()
    {
        var screen = Screen();
        await OpenCountAndTotalAsync(screen);
        var variables = screen.VariablesPanelViewModel;
        // The panel's view is shown in a window, so its menu item and the dialog it opens are real
        // controls.
        var view = new ScriptVariablesPanelView { ViewModel = variables };
        var window = new Window { Content = view };
        window.Show();

        // The variable itself and its two uses in the expressions, from the panel's Rename menu item.
        variables.SelectedArgument = variables.Variables[0];
        // The menu item's command is only bound once the view has been attached.
        await RunnerHost.WaitUntilAsync(() => view.renameMenuItem.Command is not null);
        view.renameMenuItem.Command!.Execute(null);
        // Three references: the parameter itself and its two uses; the dialog is found among the
        // windows the main window owns.
        await RunnerHost.WaitUntilAsync(() => window.OwnedWindows.Any(w => w.GetVisualDescendants().OfType<TextBlock>().Any(t => t.Text == "References: 3")));
        window.Close();
    }

    /// <summary>Opens a script of the parameter count and two sets of total, which use it.</summary>
    private static async Task OpenCountAndTotalAsync(ProjectScreenViewModel screen)
    {
        var script = Path.Combine(Directory.CreateTempSubdirectory("studio-variables-").FullName, "Main.pix");
        var saved = new Script();
        // count is the script's only parameter, of type int.
        saved.Parameters.Add(new Parameter { Name = "count", Type = typeof(int) });
        saved.Logic.Insert(0, new AbstractStep[]
        {
            new PropertySet { VariableName = "total", Expression = "count + 1" },
            new PropertySet { VariableName = "total", Expression = "total * count" }
        }, false);
        new FileSaver(script).SaveScript(saved, script);
        await screen.OpenFileAsync(script);
    }

    private static ProjectScreenViewModel Screen()
    {
        // The environment variable is process-wide; each call points it at a new folder, so the
        // settings load from an empty one.
        Environment.SetEnvironmentVariable("EVVIVIO_STUDIO_DATA_DIR", Directory.CreateTempSubdirectory("studio-documents-").FullName);
        ApplicationSettings.TryLoad(out var settings);
        // The services are the same ones the other Studio screen tests build, and the project
        // screen is taken from their main view model.
        return StudioScreenTests.StudioServices(settings).GetRequiredService<MainViewModel>().ProjectScreen;
    }
}
