/*
 * Connects an Avalonia expression editor panel to its view model while the control is active. It
 * binds the code/expression mode toggles, the editor text and script context, the property labels
 * and word wrap, and routes view-model interactions to message boxes. Each subscription is added
 * to the activation disposable, so it ends on deactivation. Double-tapping a variable inserts its
 * settable value at the caret, and Ctrl+D or Ctrl+Enter anywhere in the host window runs the
 * accept command.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using Avalonia.Markup.Xaml;
using ReactiveUI;
using Studio.ViewModels.Editors;
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Studio.Extensions;
using Studio.Localization;
using MsBox.Avalonia.Enums;

namespace Studio.Views.ProjectScreen.Panels;

/// <summary>
/// The expression property editor view.
/// </summary>
public partial class ExpressionPropertyEditorView : ReactiveUserControl<ExpressionPropertyEditorViewModel>
{
    /// <summary>
    /// A default constructor.
    /// </summary>
    public ExpressionPropertyEditorView()
    {
        InitializeComponent();

        this.WhenActivated(d =>
        {
            this.OneWayBind(ViewModel, vm => vm.CanSwitchToCodeEditor, v => v.codeEditorTogglePanel.IsVisible).DisposeWith(d);

            this.OneWayBind(ViewModel, vm => vm.IsEditingCode, v => v.codeEditorRadioButton.IsChecked).DisposeWith(d);
            // The expression button shows the inverse of IsEditingCode, so exactly one of the two
            // radio buttons is checked.
            this.OneWayBind(ViewModel, vm => vm.IsEditingCode, v => v.expressionEditorRadioButton.IsChecked, isEditingCode => !isEditingCode).DisposeWith(d);

            // A click only writes IsEditingCode on the view model; the button's checked state then
            // comes back through the one-way bindings above.
            this.codeEditorRadioButton
                .GetObservable(Button.ClickEvent)
                .Select(_ => true)
                .BindTo(this, v => v.ViewModel.IsEditingCode)
                .DisposeWith(d);

            this.expressionEditorRadioButton
                .GetObservable(Button.ClickEvent)
                .Select(_ => false)
                .BindTo(this, v => v.ViewModel.IsEditingCode)
                .DisposeWith(d);

            this.BindInteraction(ViewModel, vm => vm.ShowCodeEditorMessage, ShowCodeEditorMessageHandler).DisposeWith(d);
            this.BindInteraction(ViewModel, vm => vm.ShowExpressionEditorMessage, ShowExpressionEditorMessageHandler).DisposeWith(d);

            // Two-way binding, so typing updates Expression and assigning Expression, as the
            // double-tap handler does, replaces the whole document text.
            this.Bind(ViewModel, vm => vm.Expression, v => v.editorElement.Document.Text).DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.ScriptDocument, v => v.editorElement.ScriptDocument).DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.ScriptContext, v => v.editorElement.ScriptContext).DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.StepPropertyValue, v => v.editorElement.StepPropertyValue).DisposeWith(d);

            this.WhenAnyValue(v => v.enableWordWrapCheckBox.IsChecked)
                .BindTo(this, v => v.editorElement.WordWrap)
                .DisposeWith(d);

            this.OneWayBind(ViewModel, vm => vm.ScriptContext, v => v.variablesControl.Context).DisposeWith(d);

            this.OneWayBind(
                ViewModel,
                vm => vm.StepPropertyValue.Property.ScreenName,
                v => v.propertyScreenNameLabel.Content
                ).DisposeWith(d);

            this.OneWayBind(
                ViewModel,
                vm => vm.StepPropertyValue.Property.TypeRepresentation,
                v => v.propertyTypeLabel.Content
                ).DisposeWith(d);

            this.OneWayBind(
                ViewModel,
                vm => vm.StepPropertyValue.Property.ShortDescription,
                v => v.propertyDescriptionLabel.Text
                ).DisposeWith(d);

            // Subscribes with handled events included on both Direct and Bubble routes, so double
            // taps that inner items already marked handled still arrive here.
            this.variablesControl
                .GetObservable(DoubleTappedEvent, RoutingStrategies.Direct | RoutingStrategies.Bubble, true)
                .Subscribe(x =>
                {
                    // Only acts when the tapped element's DataContext is a VariableElement and a
                    // view model exists.
                    if (x.Source is Control source && source.DataContext is Assistive.Items.VariableElement item && ViewModel is not null)
                    {
                        var expr = ViewModel.Expression;
                        // Inserts at the caret offset; for example, Expression "ab" with the caret
                        // at 1 and value "X" gives "aXb".
                        ViewModel.Expression = expr.Insert(editorElement.CaretOffset, item.SettableValue);
                    }
                }).DisposeWith(d);

            // Listens on the whole window rather than this control, so the shortcuts work wherever
            // focus is. Equals requires the modifiers to be exactly Control, so Ctrl+Shift+D does
            // not match. Publish().RefCount() lets both key filters below share one window
            // subscription.
            var acceptKeyObservable = this.GetWindow()
                .GetObservable(KeyDownEvent)
                .Where(e => e.KeyModifiers.Equals(KeyModifiers.Control))
                .Publish()
                .RefCount();

            // Marking the event handled before running the command keeps other handlers from also
            // acting on Ctrl+D.
            acceptKeyObservable
                .Where(e => e.Key.Equals(Key.D))
                .Do(e => e.Handled = true)
                .Select(_ => Unit.Default)
                .InvokeCommand(this, v => v.ViewModel.AcceptChangesCommand)
                .DisposeWith(d);

            acceptKeyObservable
                .Where(e => e.Key.Equals(Key.Enter))
                .Do(e =>
                {
                    e.Handled = true;
                    // Copies the editor's text into Expression first, so the accept command works
                    // on what is shown in the editor.
                    ViewModel.Expression = editorElement.Document.Text;
                })
                .Select(_ => Unit.Default)
                .InvokeCommand(this, v => v.ViewModel.AcceptChangesCommand)
                .DisposeWith(d);

            this.BindInteraction(ViewModel, v => v.ShowXPathParseError, ShowXPathParseErrorHandler).DisposeWith(d);

        });
    }

    /// <summary>
    /// The message box task is discarded and the output is set at once, so the interaction
    /// completes without waiting for the user to close the box. Running on the main thread
    /// scheduler keeps the window access on the UI thread.
    /// </summary>
    private IObservable<Unit> ShowCodeEditorMessageHandler(IInteractionContext<Unit, Unit> context)
        => Observable.Start(() =>
        {
            _ = MessageBoxes.ShowAsync(VisualExtensions.GetWindow(this), Messages.MessageBox_PropertyEditor_CodeEditorMode_Code, Messages.MessageBox_PropertyEditor_CodeEditorMode_Attension, ButtonEnum.Ok, Icon.None);
            context.SetOutput(Unit.Default);
        }, RxApp.MainThreadScheduler);

    private IObservable<Unit> ShowExpressionEditorMessageHandler(IInteractionContext<Unit, Unit> context)
        => Observable.Start(() =>
        {
            _ = MessageBoxes.ShowAsync(VisualExtensions.GetWindow(this), Messages.MessageBox_PropertyEditor_CodeEditorMode_Expression, Messages.MessageBox_PropertyEditor_CodeEditorMode_Attension, ButtonEnum.Ok, Icon.None);
            context.SetOutput(Unit.Default);
        }, RxApp.MainThreadScheduler);

    private IObservable<Unit> ShowXPathParseErrorHandler(IInteractionContext<string, Unit> context)
        => Observable.Start(() =>
        {
            _ = MessageBoxes.ShowAsync(
                    VisualExtensions.GetWindow(this),
                    string.Format(Messages.MessageBox_XPathEditor_XPathFormatError_Message, context.Input),
                    Messages.MessageBox_XPathEditor_XPathFormatError_Caption,
                    ButtonEnum.Ok,
                    Icon.None);
            context.SetOutput(Unit.Default);
        }, RxApp.MainThreadScheduler);

    /// <summary>
    /// Gives the text area keyboard focus once the editor has loaded, so typing goes straight into
    /// it.
    /// </summary>
    private void EditorElement_Loaded(object? sender, RoutedEventArgs e) 
        => editorElement.TextArea.Focus();
}
