/*
 * Exercises the editing of a step's properties through the Studio's view models and Avalonia
 * views. NewDocument builds a script with one int parameter, count, and one EditedActivity step.
 * Selecting the step means adding it to the document's EditableSteps; the properties panel then
 * lists one property view model per property, each with an editor kind. Edits made in the panel,
 * in the editor window's PropertyEditorScreenViewModel, or in the controls themselves are checked
 * on the step's value and on the document's dirty flag. Two tests call Coder's completion and the
 * type browser directly, without any window.
 */
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.VisualTree;
using BR.Core;
using BR.Engine;
using BR.Logic;
using CodeContractor.Exceptions;
using ReactiveUI;
using Studio.Controls;
using Studio.Controls.Editors;
using Studio.ViewModels.Editors;
using Studio.ViewModels.ProjectScreen;
using Studio.ViewModels.ProjectScreen.Panels;
using Studio.Views.ProjectScreen.Panels;
using Tests.Runner;

namespace Tests.Studio;

/// <summary>Editing a step's properties: the properties panel, its editors, and the expression editor's completion and errors.</summary>
public class StudioPropertyEditorTests
{
    /// <summary>
    /// Power-of-two values let Read and Execute combine into one flags value. That combination is
    /// what the flags editor is expected to show and store.
    /// </summary>
    [Flags]
    public enum Access
    {
        None = 0,
        Read = 1,
        Write = 2,
        Execute = 4,
    }

    /// <summary>
    /// The panel lists these four public properties, which is why the tests wait for a count of
    /// four. Execute does nothing, because these steps are only edited, never run.
    /// </summary>
    public class EditedActivity : Activity
    {
        public string? Text { get; set; }

        /// <summary>
        /// The Monday default is what the enum editor is expected to show first, without writing
        /// anything to the step.
        /// </summary>
        public DayOfWeek Day { get; set; } = DayOfWeek.Monday;

        public Access Rights { get; set; }

        public string? Where { get; set; }

        public override void Execute(int? optionID)
        {
        }
    }

    private static (ScriptDocumentViewModel Document, ExecutableStep Step) NewDocument()
    {
        var script = new Script();
        // The count parameter is the variable that the expressions in these tests refer to.
        script.Parameters.Add(new Parameter { Name = "count", Type = typeof(int) });
        var step = new ExecutableStep(typeof(EditedActivity));
        script.Logic.Add(step, false);
        return (new ScriptDocumentViewModel(Path.Combine(Path.GetTempPath(), "edited.evvivio"), script), step);
    }

    [AvaloniaFact]
    public async Task The_selected_steps_properties_are_edited_in_the_panel_and_the_editor_window_and_change_the_step_and_the_document()
    {
        var (document, step) = NewDocument();
        var panel = new StepPropertiesPanelViewModel { Document = document };
        document.EditableSteps.Add(step);
        // The panel fills its properties asynchronously after the step is selected.
        await RunnerHost.WaitUntilAsync(() => panel.Properties.Count == 4);
        Assert.Same(step, panel.Step);
        var text = panel.Properties.Single(p => p.StepPropertyValue.PropertyName == nameof(EditedActivity.Text));
        Assert.Equal(StepPropertyEditorKind.Expression, text.EditorKind);
        Assert.Equal(StepPropertyEditorKind.Enum, panel.Properties.Single(p => p.StepPropertyValue.PropertyName == nameof(EditedActivity.Day)).EditorKind);
        Assert.Equal(StepPropertyEditorKind.FlagsEnum, panel.Properties.Single(p => p.StepPropertyValue.PropertyName == nameof(EditedActivity.Rights)).EditorKind);

        // Shown in the panel, the enum editors start on the activity's own default and change nothing.
        var window = new Window { Content = new StepPropertiesPanelView { ViewModel = panel } };
        window.Show();
        await RunnerHost.WaitUntilAsync(() => window.GetVisualDescendants().OfType<FlagsEnumButton>().Any());
        // The editors bind once they are loaded: the list then shows the step's value.
        var combo = window.GetVisualDescendants().OfType<EnumStepPropertyView>().Single().GetVisualDescendants().OfType<ComboBox>().Single();
        // The combo's items are display strings, so its selection is compared with the text
        // "Monday" rather than the enum value.
        await RunnerHost.WaitUntilAsync(() => combo.SelectedItem is "Monday");
        Assert.Equal(DayOfWeek.Monday, step.GetPropertyValue(nameof(EditedActivity.Day)).Value);
        // Showing and binding the editors alone does not mark the document dirty.
        Assert.False(document.IsDirty);

        // An enum is picked by its display value, flags by their items; both land on the step.
        combo.SelectedItem = "Friday";
        // The new selection must hold after binding, and it writes through to the step as the enum
        // value.
        Assert.Equal("Friday", combo.SelectedItem);
        Assert.Equal(DayOfWeek.Friday, step.GetPropertyValue(nameof(EditedActivity.Day)).Value);
        Assert.True(document.IsDirty);
        var flags = window.GetVisualDescendants().OfType<FlagsEnumButton>().Single();
        flags.EnumValue = Access.Read | Access.Execute;
        Assert.Equal(Access.Read | Access.Execute, step.GetPropertyValue(nameof(EditedActivity.Rights)).Value);
        // The button's text lists the set flag names, separated by a comma and a line break.
        Assert.Equal("Read," + Environment.NewLine + "Execute", flags.ButtonContent);

        // An expression written in the panel, then rewritten in the editor window, is the step's.
        document.Save();
        text.Expression = "count + 1";
        // The expression is held on the property view model and reaches the step only when
        // AcceptChangesCommand runs.
        await text.AcceptChangesCommand.Execute().ToTask();
        Assert.Equal("count + 1", step.GetPropertyValue(nameof(EditedActivity.Text)).Expression);
        Assert.True(document.IsDirty);

        var screen = new PropertyEditorScreenViewModel(text);
        Assert.Equal("count + 1", screen.Editor.Expression);
        // Switching to the code mode wraps the expression as a statement, so "count + 1" becomes
        // "return count + 1;".
        await screen.SwitchEditorMode!.Execute().ToTask();
        Assert.Equal("return count + 1;", screen.Editor.Expression);
        var editorWindow = new PropertyEditorWindow { ViewModel = screen, Content = new PropertyEditorScreenView { ViewModel = screen } };
        editorWindow.Show();
        CodeEditor? code = null;
        // The pattern both waits for the code editor to show the converted text and keeps the
        // editor it found.
        await RunnerHost.WaitUntilAsync(() => (code = editorWindow.GetVisualDescendants().OfType<CodeEditor>().FirstOrDefault()) is { Text: "return count + 1;" });
        Assert.Contains(editorWindow.GetVisualDescendants().OfType<VariablesControl>().Single().Items, v => v.Name == "count");
        // Editing the code editor's document flows back into the view model's Expression.
        code!.Document.Text = "var twice = count * 2; return twice.ToString();";
        Assert.Equal(code.Text, screen.Editor.Expression);
        Assert.StartsWith("* ", editorWindow.Title); // the window tells of the changes not on the step yet
        await screen.AcceptChangesCommand.Execute().ToTask();
        // Accepting closes the window; the step then holds the code exactly as it was written.
        await RunnerHost.WaitUntilAsync(() => !editorWindow.IsVisible); // accepting closes the editor's window
        Assert.Equal("var twice = count * 2; return twice.ToString();", step.GetPropertyValue(nameof(EditedActivity.Text)).Expression);
        window.Close();
    }

    [AvaloniaFact]
    public async Task An_expression_that_does_not_compile_is_reported_by_the_editor_and_stays_off_the_step()
    {
        var (document, step) = NewDocument();
        var panel = new StepPropertiesPanelViewModel { Document = document };
        document.EditableSteps.Add(step);
        await RunnerHost.WaitUntilAsync(() => panel.Properties.Count == 4);
        var screen = new PropertyEditorScreenViewModel(panel.Properties.Single(p => p.StepPropertyValue.PropertyName == nameof(EditedActivity.Text)));
        // The script context is taken before the edit so it can be reused for the direct compile
        // check at the end of the test.
        var context = screen.Editor.ScriptContext;

        screen.Editor.Expression = "count + missing";
        // Accepting throws CompilationException and keeps its text in CompilationError. CS0103 is
        // the C# compiler's error for a name that does not exist in the current context.
        await Assert.ThrowsAnyAsync<CompilationException>(() => screen.AcceptChangesCommand.Execute().ToTask());
        Assert.Contains("CS0103", screen.Editor.CompilationError);
        Assert.Contains("missing", screen.Editor.CompilationError);
        // The failed accept leaves the step's expression null and the document clean.
        Assert.Null(step.GetPropertyValue(nameof(EditedActivity.Text)).Expression);
        Assert.False(document.IsDirty);
        Assert.Throws<CompilationException>(() => Coder.CheckExpression("count +", null, context));
    }

    [Fact]
    public void Completion_lists_a_context_variables_members_after_a_dot_and_the_variables_in_scope_otherwise()
    {
        var context = new Context();
        context.Set("name", typeof(string), "robot");
        context.Set("items", typeof(List<int>), new List<int>());

        // Caret 5 sits just after "name.". Completion lists instance members of the variable's
        // string type; static members such as IsNullOrEmpty are left out.
        var members = Coder.GetComplitionList("name.", 5, context, null).Select(c => c.Text).ToList();
        Assert.Contains("Length", members);
        Assert.Contains("Substring", members);
        Assert.DoesNotContain("IsNullOrEmpty", members); // static, so not on a value
        // Caret 8 is the end of "items.Co"; the List<int> members that are offered include Count.
        Assert.Contains("Count", Coder.GetComplitionList("items.Co", 8, context, null).Select(c => c.Text));
        // After a type name, here Math, its static members are listed.
        Assert.Contains("Max", Coder.GetComplitionList("Math.", 5, context, null).Select(c => c.Text));

        // With no dot before the caret, completion offers variables in scope and types, each
        // tagged with its kind.
        var inScope = Coder.GetComplitionList("na", 2, context, null);
        Assert.Equal(CompletionKind.Variable, inScope.Single(c => c.Text == "name").Kind);
        Assert.Contains(inScope, c => c.Text == "String" && c.Kind == CompletionKind.Type);
        Assert.DoesNotContain(inScope, c => c.Text == "GetVariable");
    }

    [Fact]
    public void The_type_browser_builds_a_parameters_generic_type_from_its_arguments_names()
    {
        // The backtick-2 suffix is .NET's metadata name for a type with two generic parameters, so
        // the search finds the open Dictionary type.
        var browser = new UI.ViewModels.TypeBrowser.TypeBrowserViewModel(ScriptParametersPanelViewModel.AllTypes) { SearchText = "Collections.Generic.Dictionary`2" };
        browser.SelectedType = browser.FoundTypes.First(t => t == typeof(Dictionary<,>));
        browser.GenericArgumentsText = "String, Int32, Double";
        // Three argument names for a two-parameter type keep Create disabled.
        Assert.False(browser.CreateCommand.CanExecute.FirstAsync().Wait()); // a third argument is one too many
        // The argument names resolve in both short and namespace-qualified form: "String" and
        // "System.Int32".
        browser.GenericArgumentsText = "String, System.Int32";
        browser.CreateCommand.Execute().Wait();
        Assert.Equal(typeof(Dictionary<string, int>), browser.CreatedType);
    }

    [AvaloniaFact]
    public async Task An_xpath_is_edited_by_its_attributes_or_as_text_and_an_attribute_expression_that_does_not_compile_is_marked()
    {
        // Registering the Studio's views and adding the kit's resources lets the XPath editor's
        // cell views resolve and render.
        Splat.Locator.CurrentMutable.RegisterViewsForViewModels(typeof(global::Studio.App).Assembly);
        Avalonia.Application.Current!.Resources.MergedDictionaries.Add(new UiKitResources());
        var (document, step) = NewDocument();
        // The XPath has two nodes, app and button, each with a Name attribute. Giving the Where
        // property XPath settings is what makes its editor kind XPath.
        step.SetPropertyXPathSettings(nameof(EditedActivity.Where), BR.XPath.XPathSettings.TryParse("/app[@Name = 'calc']/button[@Name = 'OK']", out _));
        // Saving here means the dirty flag checked at the end comes only from the accepted edit.
        document.Save();
        var panel = new StepPropertiesPanelViewModel { Document = document };
        document.EditableSteps.Add(step);
        await RunnerHost.WaitUntilAsync(() => panel.Properties.Count == 4);
        var where = panel.Properties.Single(p => p.StepPropertyValue.PropertyName == nameof(EditedActivity.Where));
        Assert.Equal(StepPropertyEditorKind.XPath, where.EditorKind);

        var screen = new PropertyEditorScreenViewModel(where);
        var xPath = screen.XPathEditor!;
        // An XPath property opens on the XPath editor page rather than on the text editor.
        Assert.Same(xPath, screen.Current);
        var window = new Window { Content = new PropertyEditorScreenView { ViewModel = screen }, Width = 900, Height = 500 };
        window.Show();
        await RunnerHost.WaitUntilAsync(() => window.GetVisualDescendants().OfType<XPathAttributeCellPreviewView>().Any());

        // Node 1 is the button node, and attribute 0 is its Name.
        var name = xPath.XPathSettings.Nodes[1].Attributes[0];
        name.IsCSharpExpression = true;
        // As a C# expression, the attribute's value is compiled against the script context. The
        // incomplete "count +" yields exactly one error, tied to this attribute, and accepting is
        // disabled.
        name.Value = "count +";
        Assert.Same(name, Assert.Single(xPath.ContextAnalyzeErrors).Attribute);
        Assert.False(await screen.AcceptChangesCommand.CanExecute.FirstAsync());
        await RunnerHost.WaitUntilAsync(() => window.GetVisualDescendants().OfType<UI.Controls.ErrorIcon>().Any(i => i.IsVisible));
        name.Value = "count.ToString()";
        // A value that compiles clears the error list again.
        Assert.Empty(xPath.ContextAnalyzeErrors);

        // Over to the text page and back: what is edited on one page is the other's.
        xPath.XPathSettings.Nodes[0].IsEnabled = false;
        await screen.SwitchEditorMode!.Execute().ToTask();
        Assert.Same(screen.Editor, screen.Current);
        Assert.Equal("//button[@Name = 'count.ToString()']", screen.Editor.Expression);
        screen.Editor.Expression = "/app[@Name = 'calc']/button[@Name = 'Cancel']";
        await screen.SwitchEditorMode!.Execute().ToTask();
        // Switching back parses the rewritten text into nodes, so the button's Name attribute now
        // reads "Cancel".
        Assert.Equal("Cancel", xPath.XPathSettings.Nodes[1].Attributes[0].Value);

        await screen.AcceptChangesCommand.Execute().ToTask();
        // The accepted XPath is the one edited on the text page.
        Assert.Equal("/app[@Name = 'calc']/button[@Name = 'Cancel']", step.GetPropertyValue(nameof(EditedActivity.Where)).XPathSettings!.XPath);
        Assert.True(document.IsDirty);
        window.Close();
    }
}
