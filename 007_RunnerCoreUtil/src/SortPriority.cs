/*
 * Integer values rise in declaration order, from Unknown at zero to AlwaysFirst at nine.
 */
namespace Runner.Core.Util
{
    public enum SortPriority
    {
        Unknown,
        TheLowest,
        Low,
        Medium,
        IndividualTask,
        High,
        TheHighest,
        ConnectionsPrority,
        CustomContactsPriority,
        AlwaysFirst
    }
}
