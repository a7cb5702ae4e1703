/*
 * Lays out the rename dialog's content in code and, while active, binds it to
 * RenameVariableViewModel. The box edits NewEntityName, the references line formats
 * ReferencesCount, Find runs once a view model is present, and Apply runs Rename. The window to
 * close is found through TopLevel, so closing only happens when the control sits in a Window.
 */
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.ReactiveUI;
using ReactiveUI;
using Studio.Localization;
using Studio.ViewModels.ProjectScreen.Tools;

namespace Studio.Views.ProjectScreen.Tools;

/// <summary>The content of the rename dialog of a variable: its window closes with true once renamed, with false on Cancel.</summary>
public class RenameVariableView : ReactiveUserControl<RenameVariableViewModel>
{
    private readonly TextBlock _references = new();
    private readonly TextBox _newName = new() { Name = "newNameTextBox" };
    /// <summary>
    /// IsDefault lets Enter press Apply, and IsCancel lets Escape press Cancel.
    /// </summary>
    private readonly Button _apply = new() { Content = UIElements.RenameVariableView_Apply, IsDefault = true };
    private readonly Button _cancel = new() { Content = UIElements.RenameVariableView_Cancel, IsCancel = true };

    public RenameVariableView()
    {
        Content = new StackPanel
        {
            Margin = new Thickness(16d),
            Spacing = 8d,
            Children =
            {
                new TextBlock { Text = UIElements.RenameVariableView_NewVariableName },
                _newName,
                _references,
                new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8d, HorizontalAlignment = HorizontalAlignment.Right, Children = { _apply, _cancel } },
            },
        };

        this.WhenActivated(d =>
        {
            // Two-way: typing updates NewEntityName, and a name set by the view model refills the
            // box.
            this.Bind(ViewModel, vm => vm.NewEntityName, v => v._newName.Text).DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.ReferencesCount, v => v._references.Text,
                count => string.Format(UIElements.RenameVariableView_References_Format, count)).DisposeWith(d);
            // The uses of the name are counted as the dialog opens.
            this.WhenAnyValue(v => v.ViewModel).WhereNotNull().Select(_ => Unit.Default)
                .InvokeCommand(this, v => v.ViewModel!.Find).DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.Rename, v => v._apply).DisposeWith(d);
            // Each value Rename emits, that is each completed run, closes with true. A run that
            // throws emits no value, so the dialog stays open. WhenAnyObservable follows the
            // command of the current view model.
            this.WhenAnyObservable(v => v.ViewModel!.Rename)
                .Subscribe(_ => (TopLevel.GetTopLevel(this) as Window)?.Close(true)).DisposeWith(d);
            // Escape also reaches this handler through IsCancel, so it closes with false too.
            Observable.FromEventPattern(_cancel, nameof(Button.Click))
                .Subscribe(_ => (TopLevel.GetTopLevel(this) as Window)?.Close(false)).DisposeWith(d);
        });
    }
}
