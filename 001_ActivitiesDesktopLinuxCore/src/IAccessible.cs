using System.Threading.Tasks;
using Tmds.DBus.Protocol;

namespace Activities.Desktop.Linux.Core
{
    /// <summary>
    /// Contract for one object of an application's accessible tree: its place in the tree, role,
    /// states and the other interfaces it implements.
    /// </summary>
    interface IAccessible
    {
        Task<(string, ObjectPath)> GetChildAtIndexAsync(int index);
        Task<(string, ObjectPath)[]> GetChildrenAsync();
        Task<int> GetIndexInParentAsync();
        Task<string> GetRoleNameAsync();
        /// <summary>
        /// The states as a bitmask of two 32-bit words: state n is bit n % 32 of word n / 32.
        /// </summary>
        Task<uint[]> GetStateAsync();
        Task<string[]> GetInterfacesAsync();
        Task<string> GetNameAsync();
        Task<(string, ObjectPath)> GetParentAsync();
        Task<string> GetAccessibleIdAsync();
        AccessibilityBusConnection Service { get; }
        ObjectPath Path { get; }
    }

    /// <summary>
    /// A connection to the accessibility bus bound to one application's bus name.
    /// </summary>
    interface IAccessibilityBusConnection
    {
        Connection Connection { get; }
        string Destination { get; }
    }
}
