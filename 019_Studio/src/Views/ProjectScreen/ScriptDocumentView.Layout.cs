using System.Reactive;
using System.Reactive.Disposables;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using Avalonia.ReactiveUI;
using BR.Logic;
using BR.Logic.Savers;
using ReactiveUI;
using Studio.Controls;
using Studio.Data.Converters;
using Studio.Localization;
using Studio.ViewModels.ProjectScreen;
using Studio.Views.ProjectScreen.Tools;

namespace Studio.Views.ProjectScreen;

// The named controls of the code-built layout (InitializeLayout) and the deferred resources it
// asks for, made by the template builders of the other parts of this view.
public partial class ScriptDocumentView : ReactiveUserControl<ScriptDocumentViewModel>
{
    internal ScriptDocumentView scriptDocumentViewUserControl = null!;
    internal ScriptTreeView stepsView = null!;
    internal Flowchart flowchart = null!;
    internal MenuItem treeViewPasteStepsMenuItem = null!;

    // The step context menu's items, filled by name from the menu (InitializeContextMenuItems).
    private MenuItem toggleStepsEnabledMenuItem = null!;
    private MenuItem toggleStepsBreakpointsMenuItem = null!;
    private MenuItem wrapInContainerMenuItem = null!;
    private MenuItem wrapInTryCatchMenuItem = null!;
    private MenuItem moveToNewScriptMenuItem = null!;
    private MenuItem cutSelectedStepsMenuItem = null!;
    private MenuItem copySelectedStepsMenuItem = null!;
    private MenuItem copySelectedStepUIDMenuItem = null!;
    private MenuItem pasteStepsMenuItem = null!;
    private MenuItem deleteSelectedStepsMenuItem = null!;
    private MenuItem goToKnowledgeBaseMenuItem = null!;

    private void InitializeComponent()
    {
        InitializeLayout();
        ((ResourceDictionary)Resources).AddDeferred("StepRepresentationToTextBlockConverter", _ => new StepRepresentationToTextBlockConverter());

        // The dialogs of the document's own commands: the new script's file, and the expression
        // of a "set variable" step.
        this.WhenActivated(d =>
        {
            this.BindInteraction(ViewModel, vm => vm.ShowNewScriptSavingDialog, async context =>
            {
                var file = await this.GetWindow().StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
                {
                    Title = UIElements.Command_MoveToNewScript,
                    DefaultExtension = FileSaver.ScriptExtension.TrimStart('.'),
                });
                context.SetOutput(file?.TryGetLocalPath());
            }).DisposeWith(d);
            this.BindInteraction(ViewModel, vm => vm.EditPropertySetExpression, async context =>
            {
                var editor = new PropertySetExpressionViewModel(context.Input);
                var accepted = await new PropertySetExpressionWindow { ViewModel = editor, Title = editor.Title }.ShowDialog<bool>(this.GetWindow());
                context.SetOutput(accepted ? editor.Expression ?? string.Empty : null);
            }).DisposeWith(d);
        });
    }

    private object? BuildImageKindStepTemplateSelector(IServiceProvider? _) => CreateImageKindStepTemplateSelector();

    private object? BuildStepContextFlyout(IServiceProvider? _) => CreateStepsContextFlyout(null!);

    private object? BuildStringCommentStepTemplate(IServiceProvider? _) => CreateCommentStepTemplate();

    private object? BuildStringUnresolvedStepTemplate(IServiceProvider? _) => CreateUnresolvedStepTemplate();

    // A tree template, as the first commit's rule for steps (ItemsSource = Childs): a container's
    // steps are its tree item's children.
    private object? BuildStringExecutableStepTemplate(IServiceProvider? _) => new TreeDataTemplate
    {
        DataType = typeof(AbstractStep),
        ItemsSource = new Avalonia.Data.Binding(nameof(AbstractStep.Childs)),
        Content = CreateDataTemplate(typeof(AbstractStep), () => BuildStepRow(BuildStepHeader(new NameScope()))).Content,
    };

    // A step's row: at its left the status panel, which the view's double tap handler looks for by
    // name (StatusPanel, StatusGrid), with the step's breakpoint mark; then the step's header.
    private static Control BuildStepRow(Control header)
    {
        var breakpointMark = new Ellipse
        {
            Width = 10,
            Height = 10,
            Fill = new SolidColorBrush(Color.Parse("#D64545")),
            [!IsVisibleProperty] = new Avalonia.Data.Binding(nameof(AbstractStep.HaveBreakPoint)),
        };
        var statusPanel = new Border
        {
            Name = "StatusPanel",
            Width = 16,
            Background = Brushes.Transparent,
            Child = new Grid { Name = "StatusGrid", Children = { breakpointMark } },
        };
        DockPanel.SetDock(statusPanel, Avalonia.Controls.Dock.Left);
        return new DockPanel { Children = { statusPanel, header } };
    }

    private object? BuildSingleNodeHeader(IServiceProvider? _) => BuildNodeHeader();

    private object? BuildContainerNodeHeader(IServiceProvider? _) => BuildNodeHeader();

    private object? BuildUnresolvedStepHeader(IServiceProvider? _) => new TemplateResult<Control>(CreateUnresolvedStepView(), new NameScope());

    private TemplateResult<Control> BuildNodeHeader()
    {
        var nameScope = new NameScope();
        return new TemplateResult<Control>(BuildStepTemplate(null, nameScope), nameScope);
    }

    private static Control CreateUnresolvedStepView() => new UnresolvedStepView();

    /// <summary>The expression a "set variable" step gives its variable, while it is edited.</summary>
    private sealed class PropertySetExpressionViewModel(PropertySet step) : ReactiveObject
    {
        private string? _expression = step.Expression;

        public string Title => step.VariableName ?? string.Empty;

        public string? Expression
        {
            get => _expression;
            set => this.RaiseAndSetIfChanged(ref _expression, value);
        }

        public ReactiveCommand<Unit, Unit> Accept { get; } = ReactiveCommand.Create(() => { });
    }

    private sealed class PropertySetExpressionWindow() : TextInputWindow<PropertySetExpressionViewModel>(
        UIElements.ProjectWindow_TitleProperties, UIElements.ProjectWindow_TitleVariables, UIElements.OkButton, vm => vm.Expression, vm => vm.Accept);
}
