/*
 * Answers the interactions raised by the project screen view model. Yes/No/Cancel message boxes
 * become nullable booleans, and modal dialogs handle renaming, template creation and advanced
 * search. The owning window can also be hidden or shown. Each handler reads the interaction input,
 * does its UI work on RxApp.MainThreadScheduler and calls SetOutput before finishing, because the
 * view model receives the result only through that output. Separately, tool titles are bound to
 * live counts, and the window can be hidden while the screen recorder command is executing.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using Dock.Model.Core;
using MsBox.Avalonia.Enums;
using Evvivio.Activities;
using Evvivio.Common.FeatureFlags;
using ReactiveUI;
using Studio.ViewModels.ProjectScreen;
using Studio.ViewModels.ProjectScreen.Tools;
using Studio.ViewModels.ProjectScreen.Tools.AdvancedSearch;
using Studio.ViewModels.ProjectScreen.Tools.CreateUserTemplate;
using Studio.Views.ProjectScreen.Tools;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Studio.Extensions;
using Studio.Reactive;

namespace Studio.Views.ProjectScreen;

public partial class ProjectScreenView : ReactiveUserControl<ProjectScreenViewModel>
{
    /// <summary>
    /// Turns the closing-document prompt into a tri-state answer: Yes gives true, No gives false
    /// and Cancel gives null. context.Input is the document name, placed into the localized message
    /// format.
    /// </summary>
    private IObservable<System.Reactive.Unit> SaveChangesInClosingDocumentDialogHandler(
      IInteractionContext<string, bool?> context)
    {
      // FromAsync waits until subscription to show the box, and the main thread scheduler keeps
      // the message box on the UI thread.
      return Observable.FromAsync(async () =>
      {
        ButtonResult result = await MessageBoxes.ShowAsync(this.GetWindow(),  string.Format(Studio.Localization.Messages.MessageBox_DocumentClosing, context.Input),  Studio.Localization.UIElements.MessageBoxes_ConfirmAction, ButtonEnum.YesNoCancel, Icon.None);
        bool? shouldCloseDocument;
        switch (result)
        {
          case ButtonResult.Yes:
            shouldCloseDocument = new bool?(true);
            break;
          case ButtonResult.No:
            shouldCloseDocument = new bool?(false);
            break;
          case ButtonResult.Cancel:
            shouldCloseDocument = new bool?();
            break;
          default:
            // A YesNoCancel box has no other outcome here, so any other result fails the
            // observable with an exception instead of setting an output.
            throw new Exception();
        }
        // If SetOutput is never called, ReactiveUI treats the interaction as unhandled.
        context.SetOutput(shouldCloseDocument);
      }, RxApp.MainThreadScheduler);
    }

    /// <summary>
    /// Shows the rename dialog modally over the owning window, using the interaction input as its
    /// ViewModel, and passes the dialog's bool result back.
    /// </summary>
    private async Task HandleShowScriptRenameDialogInteraction(
      IInteractionContext<RenameFileViewModel, bool> context)
    {
      bool output = await new RenameFileView()
      {
        ViewModel = context.Input
      }.ShowDialog<bool>(this.GetWindow());
      context.SetOutput(output);
    }

    /// <summary>
    /// Hides the owning window on the UI scheduler, then completes the interaction with Unit so the
    /// caller can continue.
    /// </summary>
    private IObservable<System.Reactive.Unit> CollapseMainWindowHandler(
      IInteractionContext<System.Reactive.Unit, System.Reactive.Unit> interaction)
    {
      return Observable.Start(() =>
      {
        this.GetWindow().Hide();
        interaction.SetOutput(System.Reactive.Unit.Default);
      }, RxApp.MainThreadScheduler);
    }

    /// <summary>
    /// Uses the same Yes/true, No/false, Cancel/null mapping as the closing-document prompt, but
    /// with a fixed message; the Unit input is ignored.
    /// </summary>
    private IObservable<System.Reactive.Unit> SaveChangesInCreateTemplateDialogHandler(
      IInteractionContext<System.Reactive.Unit, bool?> interaction)
    {
      return Observable.FromAsync(async () =>
      {
        ButtonResult result = await MessageBoxes.ShowAsync(this.GetWindow(),  Studio.Localization.Messages.MessageBox_SaveChanges_ScriptAndProject,  Studio.Localization.UIElements.MessageBoxes_ConfirmAction, ButtonEnum.YesNoCancel, Icon.None);
        bool? dialogResult;
        switch (result)
        {
          case ButtonResult.Yes:
            dialogResult = new bool?(true);
            break;
          case ButtonResult.No:
            dialogResult = new bool?(false);
            break;
          case ButtonResult.Cancel:
            dialogResult = new bool?();
            break;
          default:
            throw new Exception();
        }
        interaction.SetOutput(dialogResult);
      }, RxApp.MainThreadScheduler);
    }

    /// <summary>
    /// Counterpart of CollapseMainWindowHandler: shows the owning window again and completes with
    /// Unit.
    /// </summary>
    private IObservable<System.Reactive.Unit> RestoreMainWindowHandler(
      IInteractionContext<System.Reactive.Unit, System.Reactive.Unit> interaction)
    {
      return Observable.Start(() =>
      {
        this.GetWindow().Show();
        interaction.SetOutput(System.Reactive.Unit.Default);
      }, RxApp.MainThreadScheduler);
    }

    private IObservable<System.Reactive.Unit> ShowCreateUserTemplateDialogHandler(
      IInteractionContext<ICreateUserTemplateViewModel, bool> interaction)
    {
      return Observable.StartAsync(async () =>
      {
        Window window = this.GetWindow();
        bool output = false;
        // Only the CreateUserTemplateViewModelNew implementation gets a dialog here. A null input
        // or any other implementation skips the dialog, and the output stays false.
        CreateUserTemplateViewModelNew createUserTemplateViewModel
            = interaction.Input as CreateUserTemplateViewModelNew;
        if (createUserTemplateViewModel != null)
          output = await new CreateUserTemplateNew()
          {
            ViewModel = createUserTemplateViewModel
          }.ShowDialog<bool>(window);
        interaction.SetOutput(output);
      }, RxApp.MainThreadScheduler);
    }

    /// <summary>
    /// Opens the advanced search dialog modally with the interaction's view model and returns the
    /// dialog's bool result.
    /// </summary>
    private async Task ShowSearchDialogHandler(
      IInteractionContext<AdvancedSearchViewModel, bool> interaction)
    {
      bool output = await new AdvancedSearchView()
      {
        ViewModel = interaction.Input
      }.ShowDialog<bool>(this.GetWindow());
      interaction.SetOutput(output);
    }

    /// <summary>
    /// Binds each dock tool's Title to a count from its panel view model, formatted by
    /// AppendCountToTitle. Every binding is added to d, so all of them are released together when d
    /// is disposed.
    /// </summary>
    private void BindToolTitles(CompositeDisposable d)
    {
      ProjectDock.UpdateLayout();
      this.OneWayBind<ProjectScreenViewModel, ProjectScreenView, int, string>(this.ViewModel, (vm => vm.ScriptParametersPanelViewModel.ParametersCount), (v => v.ScriptParametersTool.Title),
        (count => AppendCountToTitle(Localization.UIElements.ProjectWindow_TitleParams, count))).DisposeWith(d);
      this.OneWayBind<ProjectScreenViewModel, ProjectScreenView, int, string>(this.ViewModel, (vm => vm.UserVariablesViewModel.UserVariables.Count), (v => v.UserVariablesTool.Title),
        (count => AppendCountToTitle(Localization.UIElements.ProjectWindow_UserVariables_Title, count))).DisposeWith(d);
      this.OneWayBind<ProjectScreenViewModel, ProjectScreenView, int, string>(this.ViewModel, (vm => vm.ErrorPanelViewModel.Exceptions.Count), (v => v.ErrorsTool.Title),
        (count => AppendCountToTitle(Localization.UIElements.ProjectWindow_TitleErrors, count))).DisposeWith(d);
      this.OneWayBind<ProjectScreenViewModel, ProjectScreenView, int, string>(this.ViewModel, (vm => vm.BreakpointsPanelViewModel.BreakpointsCount), (v => v.BreakpointsTool.Title),
        (count => AppendCountToTitle(Localization.UIElements.ProjectWindow_TitleBreakpoints, count)))
        .DisposeWith(d);
      this.OneWayBind<ProjectScreenViewModel, ProjectScreenView, int, string>(this.ViewModel, (vm => vm.SearchResultViewModel.ResultsFound), (v => v.SearchResultTool.Title),
        (totalCount => AppendCountToTitle(Localization.UIElements.ProjectWindow_TitleSearchResult, totalCount)))
        .DisposeWith(d);
      this.OneWayBind<ProjectScreenViewModel, ProjectScreenView, int, string>(this.ViewModel, (vm => vm.ContextVariablesPanelViewModel.Variables.Count), (v => v.ContextTool.Title),
        (count => AppendCountToTitle(Localization.UIElements.ProjectWindow_TitleContext, count)))
        .DisposeWith(d);
      this.OneWayBind<ProjectScreenViewModel, ProjectScreenView, int, string>(this.ViewModel, (vm => vm.VariablesPanelViewModel.Variables.Count), (v => v.variablesTab.Title),
        (count => AppendCountToTitle(Localization.UIElements.ProjectWindow_TitleVariables, count)))
        .DisposeWith(d);
      this.OneWayBind<ProjectScreenViewModel, ProjectScreenView, int, string>(this.ViewModel, (vm => vm.WatchPanelViewModel.Items.Count), (v => v.WatchTool.Title),
        (count => AppendCountToTitle(Localization.UIElements.ProjectWindow_TitleWatch, count))).DisposeWith(d);
    }
    /// <summary>
    /// Adds the count in parentheses only when it is positive. For example, a title "Errors" with
    /// count 3 gives "Errors (3)", while a count of 0 or less gives just "Errors".
    /// </summary>
    private static string AppendCountToTitle(string title, int count)
    {
      return count <= 0 ? title : title + $" ({count})";
    }

    /// <summary>
    /// When the StudioKeepVisible feature is not enabled, Disposable.Empty is returned and the
    /// window is never hidden by this method.
    /// </summary>
    private IDisposable HideWindowWhenRecorderIsActive()
    {
      if (!RpaFeatureManager.Default.IsEnabled(Features.StudioKeepVisible))
        return Disposable.Empty;

      var window = this.GetWindow();

      // Subscribing calls HideHierarchy, and disposing that subscription disposes what
      // HideHierarchy returned. The observable never emits a value.
      var hideWindowObservable = Observable.Create<System.Reactive.Unit>(_ => window.HideHierarchy());

      // Branch selects hideWindowObservable for true IsExecuting values and Observable.Never for
      // false ones. The caller owns the returned subscription and must dispose it to stop tracking
      // the recorder.
      return this
        .WhenAnyObservable(v => v.ViewModel.StartScreenRecorder.IsExecuting)
        .Branch(isRecording => isRecording, _ => hideWindowObservable, _ => Observable.Never<System.Reactive.Unit>())
        .Subscribe();
    }
}
