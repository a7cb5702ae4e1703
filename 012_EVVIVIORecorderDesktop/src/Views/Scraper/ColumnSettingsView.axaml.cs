using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using Avalonia.VisualTree;
using EVVIVIO.Recorder.Mvvm.ViewModels.Scraper;
using ReactiveUI;
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace EVVIVIO.Recorder.Desktop.Views.Scraper;

/// <summary>One scraped column: its name, its first value, and buttons to edit its XPath or delete it.</summary>
public partial class ColumnSettingsView : ReactiveUserControl<ColumnSettingsViewModel>
{
    public ColumnSettingsView()
    {
        InitializeComponent();

        // The result view deletes or edits its selected column, so a press anywhere on this row,
        // the buttons included (which would keep the press from the list), selects the row first.
        AddHandler(PointerPressedEvent, (_, _) =>
        {
            if (this.FindAncestorOfType<ListBoxItem>() is { } item)
                item.IsSelected = true;
        }, RoutingStrategies.Tunnel);

        this.WhenActivated(d =>
        {
            // The name is written back when the box loses focus or Enter is pressed, not on each key;
            // the box then shows the name the view model kept, since it refuses an empty or repeated one.
            this.OneWayBind(ViewModel, vm => vm.ColumnName, v => v.columnNameTextBox.Text).DisposeWith(d);
            columnNameTextBox.GetObservable(LostFocusEvent).Select(_ => Unit.Default)
                .Merge(columnNameTextBox.GetObservable(KeyDownEvent, RoutingStrategies.Bubble, handledEventsToo: true)
                    .Where(e => e.Key == Key.Enter)
                    .Select(_ => Unit.Default))
                .Where(_ => ViewModel != null)
                .Subscribe(_ =>
                {
                    ViewModel!.ColumnName = columnNameTextBox.Text ?? string.Empty;
                    columnNameTextBox.Text = ViewModel.ColumnName;
                })
                .DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.CanChangeName, v => v.columnNameTextBox.IsReadOnly, canChange => !canChange)
                .DisposeWith(d);

            this.OneWayBind(ViewModel, vm => vm.PreviewValue, v => v.previewValueTextBlock.Text).DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.PreviewValue, v => v.previewValueTextBlock.IsVisible, value => value != null)
                .DisposeWith(d);

            this.BindCommand(ViewModel, vm => vm.EditCommand, v => v.editButton).DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.EditCommand, v => v.editButton.IsVisible, command => command != null)
                .DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.DeleteCommand, v => v.deleteButton).DisposeWith(d);
        });
    }
}
