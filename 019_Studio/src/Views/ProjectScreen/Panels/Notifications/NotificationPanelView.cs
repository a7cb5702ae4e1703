using System.Reactive.Disposables;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.ReactiveUI;
using ReactiveUI;
using Studio.ViewModels.ProjectScreen.Panels.Notifications;

namespace Studio.Views.ProjectScreen.Panels.Notifications;

/// <summary>
/// The project screen's notification strip, built in code like the screen around it: the message
/// and a button that closes it; hidden while there is no message.
/// </summary>
public class NotificationPanelView : ReactiveUserControl<NotificationPanelViewModel>
{
    private readonly TextBlock _message = new() { TextWrapping = Avalonia.Media.TextWrapping.Wrap, VerticalAlignment = VerticalAlignment.Center };
    private readonly Button _close = new() { Content = "✕" };

    public NotificationPanelView()
    {
        IsVisible = false;
        var panel = new DockPanel { Margin = new Avalonia.Thickness(8d, 4d) };
        DockPanel.SetDock(_close, Avalonia.Controls.Dock.Right);
        _close.Classes.Add("clickable-icon");
        panel.Children.Add(_close);
        panel.Children.Add(_message);
        var border = new Border { Child = panel };
        border.Bind(Border.BackgroundProperty, border.GetResourceObservable("SystemControlBackgroundBaseLowBrush"));
        Content = border;

        this.WhenActivated(d =>
        {
            this.OneWayBind(ViewModel, vm => vm.Message, v => v._message.Text).DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.IsVisible, v => v.IsVisible).DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.Close, v => v._close).DisposeWith(d);
        });
    }
}
