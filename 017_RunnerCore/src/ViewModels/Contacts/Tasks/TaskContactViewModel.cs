using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using ReactiveUI;
using Runner.Core.Contacts.Paths;
using Runner.Core.Contacts.Tasks;
using Runner.Core.Contacts.Visual;
using Runner.Core.Services;
using Splat;
using TaskStatus = Runner.Core.Statuses.TaskStatus;

namespace Runner.Core.ViewModels.Contacts.Tasks;

/// <summary>
/// A task contact (a robot project) in the list. Its status is the model's, announced on the main
/// thread; a new launch moves it to the top of its group.
/// </summary>
public abstract class TaskContactViewModel : ContactViewModel
{
    private DateTime _lastLaunchDateTime;

    protected TaskContactViewModel(TaskContactBase contact)
        : base(contact)
    {
        _lastLaunchDateTime = contact.LastLaunchDateTime;

        // Readers get the model's status at once; bindings hear of a change on the main thread.
        this.WhenAnyValue(x => x.Contact.Status)
            .Skip(1)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ =>
            {
                this.RaisePropertyChanged(nameof(TaskStatus));
                this.RaisePropertyChanged(nameof(CanStartTask));
                this.RaisePropertyChanged(nameof(CanStopTask));
            });

        HasParameters = ReadHasParameters(contact);
    }

    public new TaskContactBase Contact => (TaskContactBase)base.Contact;

    /// <summary>The status of the task, as the model has it now.</summary>
    public TaskStatus TaskStatus => Contact.Status;

    /// <summary>Whether the robot can be started: it is not running and the contact is loaded.</summary>
    public bool CanStartTask => IsStartable(Contact.Status);

    /// <summary>Whether the robot runs or waits for the user, so it can be stopped.</summary>
    public bool CanStopTask => IsStoppable(Contact.Status);

    public ContactDisplayStyle DisplayStyle => Contact.DisplayStyle;

    /// <summary>The task's paths (launches folder and others).</summary>
    public TaskContactPaths Paths => (TaskContactPaths)Contact.Paths;

    /// <summary>The project file the robot runs.</summary>
    public string ProjectFilename => Contact.ProjectFilename;

    /// <inheritdoc />
    public override string? ContactFile => Contact.ProjectFilename;

    /// <summary>When the robot was last started; setting it moves the contact to the top of its group.</summary>
    public DateTime LastLaunchDateTime
    {
        get => _lastLaunchDateTime;
        set
        {
            if (_lastLaunchDateTime == value)
            {
                return;
            }

            _lastLaunchDateTime = value;
            RxApp.MainThreadScheduler.Schedule(() =>
            {
                this.RaisePropertyChanged(nameof(LastLaunchDateTime));
                MoveWithPriorityCommand?.Execute(this).Subscribe(_ => { }, _ => { });
            });
        }
    }

    /// <summary>Moves the contact to the top of its priority group; takes the contact.</summary>
    public ReactiveCommand<TaskContactViewModel, Unit>? MoveWithPriorityCommand { get; private set; }

    /// <summary>Gives the contact the commands of its context menu and the command that moves it.</summary>
    public void SetCommands(ReactiveCommand<string, bool> removeContactCommand,
                            ReactiveCommand<ContactViewModel, Unit> editContactCommand,
                            ReactiveCommand<string, Unit> clearChatHistory,
                            ReactiveCommand<Unit, Unit> openHistoryFolder,
                            ReactiveCommand<TaskContactViewModel, Unit> moveWithPriority)
    {
        SetCommands(removeContactCommand, editContactCommand, clearChatHistory, openHistoryFolder);
        MoveWithPriorityCommand = moveWithPriority;
    }

    private static bool IsStartable(TaskStatus status) => status is TaskStatus.Created
                                                                  or TaskStatus.New
                                                                  or TaskStatus.Ready
                                                                  or TaskStatus.Canceled
                                                                  or TaskStatus.Complete
                                                                  or TaskStatus.Failed;

    private static bool IsStoppable(TaskStatus status) => status is TaskStatus.Running
                                                                  or TaskStatus.CurrentlyRunning
                                                                  or TaskStatus.Paused;

    /// <summary>Whether the contact's parameters.json holds parameters; false when it cannot be read.</summary>
    private static bool ReadHasParameters(TaskContactBase contact)
    {
        string? contactPath = contact.Paths?.ContactPath;
        IParameterService? parameterService = Locator.Current.GetService<IParameterService>();
        if (string.IsNullOrEmpty(contactPath) || parameterService is null)
        {
            return false;
        }

        try
        {
            return parameterService.ProjectHasParameter(contactPath);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or Newtonsoft.Json.JsonException)
        {
            return false;
        }
    }
}
