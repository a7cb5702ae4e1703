/*
 * Tests running and debugging the active script through the project screen's commands. ScreenWith
 * puts the given steps into a script, wraps it in a ScriptDocumentViewModel at a temporary path,
 * and makes it the active document of a screen built from the Studio's services. Say and Set build
 * steps that log text and assign a variable. Each test starts the run with a command, waits on
 * ExecutionManager, and reads the outcome from the log, context variables, watch, breakpoints and
 * errors panels. RunToEndAsync waits for completion and then returns the logged messages.
 */
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.VisualTree;
using BR.BaseActivities;
using BR.Core.Base;
using BR.Logic;
using Microsoft.Extensions.DependencyInjection;
using ReactiveUI;
using Studio;
using Studio.Controls;
using Studio.Settings;
using Studio.ViewModels;
using Studio.ViewModels.ProjectScreen;
using Studio.Views.ProjectScreen.Panels;
using Studio.Views.ProjectScreen.Tools.ObjectBrowser;
using Tests.Core;
using static Tests.Runner.RunnerHost;

namespace Tests.Studio;

/// <summary>The run and debug of the active script from the project screen, as its view models join them.</summary>
public class StudioRunTests
{
    private static ExecutableStep Say(string text)
    {
        // Text is set as an expression, so callers pass a C# string literal or an interpolated
        // string.
        var step = (ExecutableStep)StepFactory.Create(typeof(EngineTests.Say));
        step.SetPropertyExpression("Text", text);
        return step;
    }

    private static PropertySet Set(string variable, string expression) => new() { VariableName = variable, Expression = expression };

    /// <summary>A project screen whose active document holds <paramref name="steps"/>.</summary>
    private static ProjectScreenViewModel ScreenWith(params AbstractStep[] steps)
    {
        var script = new Script();
        // The steps are inserted at position 0 in the order given.
        script.Logic.Insert(0, steps, false);
        var screen = StudioScreenTests.StudioServices(ApplicationSettings.Default).GetRequiredService<MainViewModel>().ProjectScreen;
        var document = new ScriptDocumentViewModel(Path.Combine(Path.GetTempPath(), "Main.pix"), script);
        screen.ScriptDocuments.Add(document);
        screen.ActiveDocument = document;
        return screen;
    }

    private static async Task<List<string>> RunToEndAsync(ProjectScreenViewModel screen)
    {
        // The one-minute limit makes a run that never completes fail instead of hang.
        await screen.ExecutionManager.Completion.WaitAsync(TimeSpan.FromMinutes(1));
        // The test also waits for the state to read Stopped, so the later checks of panels and
        // commands see a finished run.
        await WaitUntilAsync(() => screen.ExecutionManager.State == ExecutionState.Stopped);
        return screen.LogPanelViewModel.Items.Select(i => i.Message).ToList();
    }

    [AvaloniaFact]
    public async Task Debug_stops_at_the_breakpoint_shows_the_variables_takes_a_value_and_steps_on_to_the_end()
    {
        var stop = Set("count", "count + 1");
        stop.HaveBreakPoint = true;
        var last = Say("$\"then {count}\"");
        var screen = ScreenWith(Set("count", "1"), Say("$\"count is {count}\""), stop, last);
        // The breakpoints panel already counts the flagged step before any run starts.
        Assert.Equal(1, screen.BreakpointsPanelViewModel.BreakpointsCount);
        // Continue stays disabled until a run is paused.
        Assert.False(await screen.ContinueExecution.CanExecute.FirstAsync().ToTask());

        await screen.StartDebug.Execute().ToTask();
        // The context variables panel becomes valid only while the run is paused.
        await WaitUntilAsync(() => screen.ContextVariablesPanelViewModel.IsValid);
        Assert.Equal(stop.Id, screen.ExecutionManager.CurrentStepId);
        Assert.True(screen.WatchPanelViewModel.IsValid);
        // A new run cannot start while this one is paused.
        Assert.False(await screen.StartScript.CanExecute.FirstAsync().ToTask());
        var count = Assert.Single(screen.ContextVariablesPanelViewModel.Variables);
        Assert.Equal(("count", "Int32", 1), (count.Name, count.TypeRepresentation, count.Value));
        // A value is entered as an expression and evaluated in the paused context: 1 * 10 gives
        // 10.
        count.Value = "count * 10";
        Assert.Equal(10, count.Value);
        screen.WatchPanelViewModel.NewExpression = "count * 2";
        // The watch expression is evaluated against the current values: 10 * 2 gives 20.
        await screen.WatchPanelViewModel.AddItem.Execute().ToTask();
        var watch = Assert.Single(screen.WatchPanelViewModel.Items);
        Assert.Equal(20, watch.Value);

        // NextStep runs the stopped step, setting count to 10 + 1 = 11, then pauses on the last
        // step. The watch is recomputed to 22.
        await screen.NextStep.Execute().ToTask();
        await WaitUntilAsync(() => screen.ContextVariablesPanelViewModel.IsValid && screen.ExecutionManager.CurrentStepId == last.Id);
        Assert.Equal(11, Assert.Single(screen.ContextVariablesPanelViewModel.Variables).Value);
        Assert.Equal(22, watch.Value);
        await screen.ContinueExecution.Execute().ToTask();

        // The first Say ran before the edit and logged 1; the last one logs 11.
        Assert.Equal(new[] { "count is 1", "then 11" }, await RunToEndAsync(screen));
        // After the run ends, the panel is no longer valid and there is no current step.
        Assert.False(screen.ContextVariablesPanelViewModel.IsValid);
        Assert.Null(screen.ExecutionManager.CurrentStepId);
    }

    [AvaloniaFact]
    public async Task Pause_stops_a_running_script_before_its_next_step_and_stop_cancels_the_paused_run_without_an_error()
    {
        var again = Set("n", "n + 1");
        // The GoToStep jumps back to the increment, so the script loops forever until it is paused
        // or stopped.
        var loop = (ExecutableStep)StepFactory.Create(new GoToStep { GUID = again.Id });
        var screen = ScreenWith(Set("n", "0"), again, loop);

        await screen.StartScript.Execute().ToTask();
        // Waiting until the loop step is current confirms the run is underway before it is paused.
        await WaitUntilAsync(() => screen.ExecutionManager.CurrentStepId == loop.Id);
        await screen.PauseExecution.Execute().ToTask();
        await WaitUntilAsync(() => screen.ContextVariablesPanelViewModel.IsValid);
        var n = (int)Assert.Single(screen.ContextVariablesPanelViewModel.Variables).Value!;
        await Task.Delay(200);
        // An unchanged n after 200 ms shows that the pause holds the run.
        Assert.Equal(n, screen.ExecutionManager.Processor!.Context.Get("n"));
        await screen.StopExecution.Execute().ToTask();

        // Stopping a paused run logs nothing, so the log is empty, and a new run can start
        // afterwards.
        Assert.Empty(await RunToEndAsync(screen));
        Assert.True(await screen.StartScript.CanExecute.FirstAsync().ToTask());
    }

    [AvaloniaFact]
    public async Task A_run_from_a_step_skips_the_steps_before_it_and_goes_into_its_branch_only()
    {
        var from = Say("\"from\"");
        var then = StepFactory.Create(typeof(IfTrue));
        then.Add(from, false);
        var otherwise = StepFactory.Create(typeof(IfFalse));
        otherwise.Add(Say("\"else\""), false);
        var ifStep = StepFactory.Create(typeof(If));
        // The condition is false, so a normal run would take the else branch. Starting from a step
        // inside IfTrue runs that step, then goes on after the If, skipping "before" and the else
        // branch.
        ifStep.SetPropertyExpression("Condition", "false");
        ifStep.Insert(0, new[] { then, otherwise }, false);
        var screen = ScreenWith(Say("\"before\""), ifStep, Say("\"after\""));

        await screen.StartByStep.Execute(from).ToTask();

        Assert.Equal(new[] { "from", "after" }, await RunToEndAsync(screen));
    }

    [AvaloniaFact]
    public async Task A_disabled_step_neither_runs_nor_stops_and_a_failing_step_ends_the_run_in_the_log_and_the_errors()
    {
        var disabled = Say("\"two\"");
        disabled.EnableStatus = false;
        // The step is disabled, so its breakpoint does not stop the debug run either.
        disabled.HaveBreakPoint = true;
        // The expression "1 +* 2" does not compile, so this step fails and ends the run before
        // "four".
        var failing = Set("x", "1 +* 2");
        var screen = ScreenWith(Say("\"one\""), disabled, Say("\"three\""), failing, Say("\"four\""));

        await screen.StartDebug.Execute().ToTask();

        var log = await RunToEndAsync(screen);
        Assert.Equal(new[] { "one", "three" }, log.Take(2));
        // The error entry is the only one after the two messages. It names step 4, counting the
        // disabled step, because the failing step is the fourth in the script.
        Assert.StartsWith("Step 4 ", Assert.Single(log.Skip(2)));
        Assert.Same(failing, screen.LogPanelViewModel.Items.Last().Step);

        // The error is also in the errors panel, and the log's line goes to the step.
        Assert.StartsWith("Step 4 ", Assert.Single(screen.ErrorPanelViewModel.Exceptions).Error.Text);
        // Navigating from the log line selects the failing step in the active document.
        await screen.LogPanelViewModel.NavigateToStep!.Execute(failing).ToTask();
        Assert.Same(failing, Assert.Single(screen.ActiveDocument!.EditableSteps));
    }

    [AvaloniaFact]
    public async Task The_context_panel_lists_a_paused_runs_variables_and_opens_the_object_browser_on_one()
    {
        // As the Studio's start-up registers its views, and its App.axaml the grid's theme and the kit's resources.
        Splat.Locator.CurrentMutable.RegisterViewsForViewModels(typeof(App).Assembly);
        Application.Current!.Resources.MergedDictionaries.Add(new UiKitResources());
        Application.Current!.Styles.Add(new StyleInclude(new Uri("avares://Studio/")) { Source = new Uri("avares://Avalonia.Controls.DataGrid/Themes/Fluent.xaml") });
        var stop = Say("\"done\"");
        stop.HaveBreakPoint = true;
        var screen = ScreenWith(Set("words", "new List<string> { \"a\", \"b\" }"), stop);
        var window = new Window { Content = new ContextVariablesPanelView { ViewModel = screen.ContextVariablesPanelViewModel } };
        window.Show();

        await screen.StartDebug.Execute().ToTask();
        // The variable's row text appearing in the window shows the run is paused and the grid is
        // bound.
        await WaitUntilAsync(() => window.GetVisualDescendants().OfType<TextBlock>().Any(t => t.Text == "words"));
        var words = Assert.Single(screen.ContextVariablesPanelViewModel.Variables);
        // The type is shown in C# form, with the generic argument in angle brackets.
        Assert.Equal("List<String>", words.TypeRepresentation);
        // ExploreValue opens the object browser as an owned window of the panel's window.
        await words.ExploreValue.Execute().ToTask();

        var browser = Assert.Single(window.OwnedWindows);
        Assert.Equal("words (List<String>)", browser.Title);
        await WaitUntilAsync(() => browser.GetVisualDescendants().OfType<ObjectPropertyBrowserView>().Any()
            && browser.GetVisualDescendants().OfType<TextBlock>().Any(t => t.Text == "Count"));
        browser.Close();
        // The paused run is continued after the browser closes, so the test ends with a finished
        // run.
        await screen.ContinueExecution.Execute().ToTask();
        Assert.Equal(new[] { "done" }, await RunToEndAsync(screen));
        window.Close();
    }
}
