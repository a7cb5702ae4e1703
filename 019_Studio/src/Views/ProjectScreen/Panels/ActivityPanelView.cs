/*
 * Shows the activity groups as a two-level tree under a search box bound to SearchText, and starts
 * a drag when the left button, pressed over an activity row, moves far enough. A tunnelling
 * handler stores the press. The move handler checks the button, the distance and the item under
 * the pointer. It then hands the stored press to DragDrop, with the activity's type packed under
 * the script document's step format.
 */
using System.Reactive.Disposables;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.ReactiveUI;
using ReactiveUI;
using Studio.Localization;
using Studio.ViewModels.DragDrop;
using Studio.ViewModels.ProjectScreen.Panels;
using Studio.ViewModels.ProjectScreen.Panels.Activities;

namespace Studio.Views.ProjectScreen.Panels;

/// <summary>
/// The activities panel, built in code like the screen around it: a search box over the groups
/// of activities. An activity is dragged into a script document, which makes a step of it.
/// </summary>
public class ActivityPanelView : ReactiveUserControl<ActivityPanelViewModel>
{
    private readonly TextBox _search = new() { Watermark = UIElements.SearchActivityTextBoxWatermark, Margin = new Avalonia.Thickness(4d) };
    private readonly TreeView _tree = new();
    /// <summary>
    /// Holds the last press seen on the tree; it is cleared when a drag starts, so one press starts
    /// at most one drag.
    /// </summary>
    private PointerPressedEventArgs? _pressed;

    public ActivityPanelView()
    {
        // Groups render in semibold and expose their Activities as children; any other item is
        // shown as an activity with no children.
        _tree.ItemTemplate = new FuncTreeDataTemplate<object>(
            (item, _) => item is ActivityGroupViewModel
                ? new TextBlock { [!TextBlock.TextProperty] = new Binding(nameof(ActivityGroupViewModel.Name)), FontWeight = Avalonia.Media.FontWeight.SemiBold }
                : new TextBlock { [!TextBlock.TextProperty] = new Binding(nameof(ActivityTreeItemViewModel.Name)), VerticalAlignment = VerticalAlignment.Center },
            item => item is ActivityGroupViewModel group ? group.Activities : Array.Empty<object>());
        var panel = new DockPanel();
        DockPanel.SetDock(_search, Avalonia.Controls.Dock.Top);
        panel.Children.Add(_search);
        panel.Children.Add(_tree);
        Content = panel;

        // Tunnel routing sees the press before the tree's items handle it, so selection handling
        // cannot swallow it.
        _tree.AddHandler(PointerPressedEvent, (_, e) => _pressed = e, Avalonia.Interactivity.RoutingStrategies.Tunnel);
        _tree.AddHandler(PointerMovedEvent, OnPointerMoved, Avalonia.Interactivity.RoutingStrategies.Tunnel);

        this.WhenActivated(d =>
        {
            this.OneWayBind(ViewModel, vm => vm.Groups, v => v._tree.ItemsSource).DisposeWith(d);
            this.Bind(ViewModel, vm => vm.SearchText, v => v._search.Text).DisposeWith(d);
        });
    }

    private async void OnPointerMoved(object? sender, PointerEventArgs e)
    {
        // A drag starts when the pressed pointer has moved a few pixels off an activity.
        if (_pressed is null || !e.GetCurrentPoint(_tree).Properties.IsLeftButtonPressed
            || (_pressed.GetPosition(_tree) - e.GetPosition(_tree)) is var delta && Math.Abs(delta.X) + Math.Abs(delta.Y) < 4d
            || (e.Source as Control)?.DataContext is not ActivityTreeItemViewModel activity)
        {
            // Returns early while no press is stored, while the left button is up, while the
            // pointer has moved less than 4 pixels in summed X and Y distance, or while the
            // pointer is not over an activity. For example, a move of 2 right and 1 down sums to 3
            // and does nothing.
            return;
        }

        var pressed = _pressed;
        // The press is cleared before the await, so moves that arrive during the drag do not start
        // a second one.
        _pressed = null;
        var data = new DataObject();
        data.Set(ScriptDocumentView.StepDragFormat, new ActivityInfoDragData(activity.ActivityType));
        // The stored press event starts the drag, and the Copy effect leaves the activity in the
        // panel.
        await Avalonia.Input.DragDrop.DoDragDrop(pressed, data, DragDropEffects.Copy);
    }
}
