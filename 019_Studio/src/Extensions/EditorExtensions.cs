/*
 * Ties an editor view's window to its view model with Rx subscriptions, each returned as a
 * disposable for the caller to keep and dispose. The title follows the name, step and dirty flag,
 * while Escape, the accept command and a force-close interaction close the window. The shared
 * view.ForceClose flag links these paths: a deliberate close sets it first, so the Closing handler
 * lets it through instead of cancelling it and asking about unsaved changes.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using MsBox.Avalonia.Enums;
using ReactiveUI;
using Studio.ViewModels;
using Studio.ViewModels.Editors;
using Studio.Views;
using AbstractStep = BR.Logic.AbstractStep;
using ExecutableStep = BR.Logic.ExecutableStep;
using IEditorView = Studio.Views.IEditorView;

namespace Studio.Extensions;

internal static class EditorExtensions
{
    /// <summary>
    /// Reformats the title on every change of the three values, passing a "* " dirty marker, the
    /// name, the activity screen name for an ExecutableStep (otherwise empty) and the step's
    /// GlobalIndex, which is null when there is no step.
    /// </summary>
    internal static IDisposable? BindWindowTitleToEditorName<TView, TViewModel>(this TView view, TViewModel c)
        where TView : Visual, IEditorView, IViewFor<TViewModel>
        where TViewModel : ReactiveObject, IEditorViewModel =>
        view.WhenAnyValue(v => v.ViewModel!.Name, v => v.ViewModel!.Step!,
            v => v.ViewModel!.IsDirty,
            (name, step, isDirty) => string.Format(Localization.UIElements.EditorWindow_Title_Template,
                                                   isDirty ? "* " : string.Empty,
                                                   name,
                                                   step is ExecutableStep executableStep
                                                       ? executableStep.ActivityScreenName
                                                       : string.Empty,
                                                   step?.GlobalIndex))
                   .Subscribe(editorTitle => view.GetWindow()
                                                 .Title = editorTitle);

    /// <summary>
    /// Tunnel routing lets the window see Escape before the focused control does; ForceClose stays
    /// unset, so the Closing logic below still checks for unsaved changes.
    /// </summary>
    internal static IDisposable? BindCloseWindowOnEscKey<TView, TViewModel>(this TView view, TViewModel c)
        where TView : Visual, IEditorView, IViewFor<TViewModel>
        where TViewModel : ReactiveObject, IEditorViewModel =>
        view.GetWindow()
            .GetObservable(InputElement.KeyDownEvent, RoutingStrategies.Tunnel)
            .Where(e => e.Key == Key.Escape)
            .Subscribe(_ => view.GetWindow()
                                .Close(false));

    internal static IDisposable? BindForceCloseWindowOnAcceptCommand<TView, TViewModel>(this TView view,
        TViewModel c)
        where TView : Visual, IEditorView, IViewFor<TViewModel>
        where TViewModel : ReactiveObject, IEditorViewModel =>
        view.WhenAnyObservable(v => v.ViewModel!.AcceptChangesCommand)
            .Subscribe(_ =>
            {
                // Set before closing so the Closing handler neither cancels this close nor
                // prompts.
                view.ForceClose = true;
                view.GetWindow()
                    .Close(false);
            });

    /// <summary>
    /// Cancels every close unless ForceClose is set, then asks the latest view model: a dirty one
    /// goes through ClosingEditorInteraction, a clean one yields true at once. On true the close is
    /// repeated on the UI thread with ForceClose set, so the second Closing event passes; false
    /// keeps the window open.
    /// </summary>
    internal static IDisposable? BindClosingEditorWindowLogic<TView, TViewModel>(this TView view,
        Window parentWindow,
        TViewModel c)
        where TView : Visual, IEditorView, IViewFor<TViewModel>
        where TViewModel : ReactiveObject, IEditorViewModel =>
        Observable.FromEventPattern<WindowClosingEventArgs>(
                      handler => parentWindow.Closing += handler,
                      handler => parentWindow.Closing -= handler)
                  .Do(x => x.EventArgs.Cancel = !view.ForceClose)
                  .Where(_ => !view.ForceClose)
                  .WithLatestFrom(view.WhenAnyValue(v => v.ViewModel), (_, viewModel) => viewModel)
                  .SelectMany(viewModel =>
                       viewModel is {IsDirty: true}
                           ? viewModel.ClosingEditorInteraction.Handle(viewModel)
                           : Observable.Return(true))
                  .Where(needClose => needClose)
                  .ObserveOn(RxApp.MainThreadScheduler)
                  .Subscribe(_ =>
                  {
                      view.ForceClose = true;
                      view.GetWindow()
                          .Close();
                  });

    internal static IDisposable? BindForceCloseEditorWindowInteraction<TView, TViewModel>(this TView view,
        TViewModel viewModel)
        where TView : Visual, IEditorView, IViewFor<TViewModel>
        where TViewModel : ReactiveObject, IEditorViewModel =>
        view.BindInteraction(viewModel,
            vm => vm.ForceCloseEditorWindowInteraction,
            context => Observable.Start(() =>
            {
                // Marked as forced so the Closing handler lets this close through without
                // prompting again.
                view.ForceClose = true;
                view.GetWindow()
                    .Close(false);
                context.SetOutput(Unit.Default);
            }, RxApp.MainThreadScheduler));

    /// <summary>
    /// Yes saves through AcceptChangesCommand and closes; No closes without saving; Ok, offered
    /// only with OkCancel when saving is impossible, maps to CanSave and so, with CanSave false,
    /// also closes without saving; Cancel gives null, reported as false, leaving the window open.
    /// </summary>
    internal static IDisposable? BindClosingEditorDialogInteraction<TView, TViewModel>(this TView view,
        TViewModel viewModel) where TView : Visual, IEditorView, IViewFor<TViewModel>
        where TViewModel : ReactiveObject, IEditorViewModel =>
        view.BindInteraction(viewModel,
            vm => vm.ClosingEditorInteraction,
            context => Observable.FromAsync(async () =>
            {
                var editorViewModel = context.Input;

                // A null property value, step or document becomes an empty string, so the template
                // always receives its three arguments.
                var message = string.Format(
                    editorViewModel.CanSave
                        ? Localization.Messages.MessageBox_EditorClosing
                        : Localization.Messages.MessageBox_EditorClosing_CantSave,
                    editorViewModel.StepPropertyValue?.PropertyName ?? string.Empty,
                    editorViewModel.Step?.Title ?? string.Empty,
                    editorViewModel.ScriptDocument?.Name.Trim() ?? string.Empty);

                var buttons = editorViewModel.CanSave
                    ? ButtonEnum.YesNoCancel
                    : ButtonEnum.OkCancel;

                var clickButtonResult = await MessageBoxes.ShowAsync(
                    view.GetWindow(),
                    message,
                    Localization.Messages.MessageBox_EditorClosingTitle,
                    buttons);

                var needCloseWindow = clickButtonResult switch
                {
                    ButtonResult.Yes => true,
                    ButtonResult.Ok => editorViewModel.CanSave,
                    ButtonResult.No => false,
                    ButtonResult.Cancel => (bool?)null,
                    _ => throw new System.Diagnostics.UnreachableException()
                };

                if (needCloseWindow is true)
                {
                    await editorViewModel.AcceptChangesCommand.Execute();
                }

                // Any answer except Cancel lets the window close, whether or not changes were
                // saved.
                context.SetOutput(needCloseWindow != null);

            }, RxApp.MainThreadScheduler));
}
