/*
 * Shows a view model's context variables in a data grid and lets the user edit them in place. On
 * activation it binds the grid to the variable list and answers the object-explorer interaction by
 * opening a browser window titled with the variable's name and type. When an editor cell loses
 * focus with changed text, that text runs as an assignment against the view model's namespaces and
 * context, and any exception appears in an error message box.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using BR;
using ReactiveUI;
using Studio.Controls.Editors;
using Studio.Helpers;
using Studio.Localization;
using Studio.ViewModels.ProjectScreen.Panels;
using Studio.ViewModels.ProjectScreen.Tools;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Studio.Views.ProjectScreen.Panels;

public partial class ContextVariablesPanelView : ReactiveUserControl<ContextVariablesPanelViewModel>
{
    public ContextVariablesPanelView()
    {
        InitializeComponent();
        // Both subscriptions are disposed with d, so they are released when the view deactivates.
        this.WhenActivated(
            d =>
            {
                this.OneWayBind(ViewModel, vm => vm.Variables, v => v.VariablesDataGrid.ItemsSource).DisposeWith(d);
                this.BindInteraction(
                    ViewModel,
                    vm => vm.ShowObjectExporer,
                    interaction =>
                    {
                        var param = interaction.Input;

                        var window = ObjectBrowserWindowCreator.Create(new ObjectExplorerViewModel(param.Value), VisualExtensions.GetWindow(this));
                        window.Title = $"{param.Name} ({param.Type.Representation()})";
                        window.Show(VisualExtensions.GetWindow(this));

                        // Setting the output marks the interaction as handled for the view model
                        // that raised it.
                        interaction.SetOutput(Unit.Default);
                        return Observable.Return(Unit.Default);
                    }).DisposeWith(d);
            });
    }

    private void OnCodeEditorFocusLost(object? sender, RoutedEventArgs e)
    {
        var element = (CodeEditor)sender!;

        // Cells not bound to a variable, or with no text, are skipped.
        if (element.DataContext is not ContextVariableViewModel parameter || element.Text == null)
            return;

        var value = parameter.Value?.ToString();

        // Comparing with the value's string form skips unedited cells: a value of 5 with text "5"
        // runs nothing.
        if (value != element.Text)
            this.TryEnterValue(element, parameter);
    }

    private void TryEnterValue(CodeEditor editor, ContextVariableViewModel parameter)
    {
        try
        {
            this.EnterValue(editor, parameter);
        }
        catch (Exception ex)
        {
            // The message box is not awaited, so the handler returns at once. Compilation
            // errors and run-time errors thrown by the expression are both reported to the user.
            _ = MessageBoxes.ShowErrorAsync(this.GetWindow(), ex.Message, Messages.MessageBox_WrongInput_Caption);
        }
    }

    private void EnterValue(CodeEditor editor, ContextVariableViewModel parameter)
    {
        // Builds an assignment such as "count = 5" from the variable name and the editor text.
        BR.Engine.Coder.ExecuteExpression(
                           parameter.Name + " = " + editor.Text,
                           this.ViewModel.Namespaces,
                           this.ViewModel.Context);
    }
}
