using System.Reactive;
using ReactiveUI;
using Runner.Core.Contacts.Runner;
using Runner.Core.Util;

namespace Runner.Core.ViewModels.Contacts.Runner;

/// <summary>
/// The Runner itself, always first in the list; its history can be cleared and opened, but it
/// cannot be removed or edited.
/// </summary>
public class RunnerContactViewModel : ContactViewModel
{
    public RunnerContactViewModel(RunnerContact contact,
                                  ReactiveCommand<string, Unit> clearChatHistoryCommand,
                                  ReactiveCommand<Unit, Unit> openHistoryFolder)
        : base(contact)
    {
        ClearChatHistoryCommand = clearChatHistoryCommand;
        OpenHistoryFolderCommand = openHistoryFolder;
    }

    public new RunnerContact Contact => (RunnerContact)base.Contact;

    /// <summary>The Runner always comes first.</summary>
    public SortPriority SortPriority => SortPriority.AlwaysFirst;
}
