using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Runner.Core.Contacts.Impacts;
using Runner.Core.Statuses;

namespace Runner.Core.ViewModels.Contacts.Impacts;

/// <summary>
/// A remote task of a master. Its status follows the model's, on the main thread; it can be
/// started or cancelled only while its master connection is connected.
/// </summary>
public partial class MasterTaskImpactContactViewModel : ImpactContactViewModel
{
    private readonly ObservableAsPropertyHelper<MasterTaskImpactStatus> _taskStatus;
    private readonly ObservableAsPropertyHelper<bool> _canStartTask;
    private readonly ObservableAsPropertyHelper<bool> _canCancelTask;

    public MasterTaskImpactContactViewModel(MasterTaskImpactContact contact)
        : base(contact)
    {
        _taskStatus = this.WhenAnyValue(x => x.Contact.MasterTaskImpactStatus)
                          .ObserveOn(RxApp.MainThreadScheduler)
                          .ToProperty(this, x => x.TaskStatus, initialValue: contact.MasterTaskImpactStatus);

        _canStartTask = this.WhenAnyValue(x => x.TaskStatus, x => x.IsMasterConnected,
                                (status, connected) => connected && status is MasterTaskImpactStatus.Available or MasterTaskImpactStatus.TaskFinished)
                            .ToProperty(this, x => x.CanStartTask, initialValue: false);

        _canCancelTask = this.WhenAnyValue(x => x.TaskStatus, x => x.IsMasterConnected,
                                 (status, connected) => connected && status is MasterTaskImpactStatus.Waiting or MasterTaskImpactStatus.Working)
                             .ToProperty(this, x => x.CanCancelTask, initialValue: false);
    }

    public new MasterTaskImpactContact Contact => (MasterTaskImpactContact)base.Contact;

    /// <summary>The state of the remote task on the master.</summary>
    public MasterTaskImpactStatus TaskStatus => _taskStatus.Value;

    /// <summary>Whether the task's master connection is connected; kept by the impact contact manager.</summary>
    [Reactive]
    public partial bool IsMasterConnected { get; set; }

    /// <summary>Whether a run can be asked for: the task is available or finished, and its master connected.</summary>
    public bool CanStartTask => _canStartTask.Value;

    /// <summary>Whether the run can be cancelled: it waits or works, and its master is connected.</summary>
    public bool CanCancelTask => _canCancelTask.Value;

    /// <summary>Shows a new name; the model is given it when it has another.</summary>
    public void UpdateDisplayName(string displayName)
    {
        if (!string.IsNullOrEmpty(displayName) && Contact.DisplayStyle.DisplayName != displayName)
        {
            Contact.DisplayStyle.DisplayName = displayName;
        }

        RaiseDisplayNameChanged();
    }
}
