using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;
using UI.Core;

namespace Studio.ViewModels.ProjectScreen.Panels.Notifications;

/// <summary>
/// The strip above the project screen's panels: the last message the screen was told, until the
/// user closes it.
/// </summary>
public class NotificationPanelViewModel : ViewModelBase
{
    private string? _message;

    public NotificationPanelViewModel()
    {
        this.WhenAnyValue(x => x.Message)
            .Select(message => !string.IsNullOrEmpty(message))
            .ToProperty(this, x => x.IsVisible, out _isVisible);
        Close = ReactiveCommand.Create(() => { Message = null; });
    }

    private readonly ObservableAsPropertyHelper<bool> _isVisible;

    public string? Message
    {
        get => _message;
        private set => this.RaiseAndSetIfChanged(ref _message, value);
    }

    public bool IsVisible => _isVisible.Value;

    public ReactiveCommand<Unit, Unit> Close { get; }

    /// <summary>Shows the message in place of the one shown.</summary>
    public void Show(string message) => Message = message;
}
