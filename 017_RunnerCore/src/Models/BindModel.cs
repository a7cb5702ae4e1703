using ReactiveUI;

namespace Runner.Core.Models;

/// <summary>
/// View models bound together by the unread-message service (a contact's list item and its chat):
/// they share one unread counter, kept for the contact whose id they carry.
/// </summary>
public class BindModel : ReactiveObject
{
    private int _unreadCount;

    public BindModel(Guid contactGuid, IReadOnlyList<object> viewModels)
    {
        ContactGuid = contactGuid;
        ViewModels = viewModels;
    }

    /// <summary>The contact the counter belongs to; empty when no bound view model names one.</summary>
    public Guid ContactGuid { get; }

    public IReadOnlyList<object> ViewModels { get; }

    /// <summary>Messages that arrived while the contact's chat was not the open one.</summary>
    public int UnreadCount
    {
        get => _unreadCount;
        set
        {
            this.RaiseAndSetIfChanged(ref _unreadCount, value);
            this.RaisePropertyChanged(nameof(HasUnread));
        }
    }

    public bool HasUnread => UnreadCount > 0;

    /// <summary>True when the view model is one of <see cref="ViewModels"/> (same instance).</summary>
    public bool Contains(object viewModel) => ViewModels.Any(x => ReferenceEquals(x, viewModel));
}
