using Runner.Core.Util;
using Runner.Core.ViewModels.Contacts;
using Runner.Core.ViewModels.Contacts.Connections;
using Runner.Core.ViewModels.Contacts.Custom;
using Runner.Core.ViewModels.Contacts.Runner;

namespace Runner.Core.Converters;

/// <summary>
/// Gives each kind of contact its place in the contact list, which is ordered by descending
/// priority: the Runner first, then custom contacts, master connections, and last the task and
/// task impact contacts.
/// </summary>
public static class SortPriorityConverter
{
    public static SortPriority GetSortPriority(ContactViewModel contactViewModel) => contactViewModel switch
    {
        RunnerContactViewModel => SortPriority.AlwaysFirst,
        CustomContactViewModel => SortPriority.CustomContactsPriority,
        ConnectionContactViewModel => SortPriority.ConnectionsPrority,
        null => SortPriority.Unknown,
        _ => SortPriority.IndividualTask,
    };
}
