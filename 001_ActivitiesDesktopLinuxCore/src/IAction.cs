/*
 * Declares awaitable calls on one remote object's list of actions on the accessibility bus, with
 * the object fixed by Service and Path. Actions are addressed by integer index. GetActionsAsync
 * returns the strings for every action in one call.
 */
using System;
using System.Buffers;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Tmds.DBus.Protocol;

namespace Activities.Desktop.Linux.Core
{
    interface IAction
    {
        Task<string> GetDescriptionAsync(int index);
        Task<string> GetNameAsync(int index);
        Task<string> GetLocalizedNameAsync(int index);
        Task<string> GetKeyBindingAsync(int index);
        /// <summary>
        /// Returns each action's name, localized name and description together, saving one awaited
        /// call per index and per string.
        /// </summary>
        Task<(string Name, string LocalizedName, string Description)[]> GetActionsAsync();
        Task<bool> DoActionAsync(int index);
        Task SetNActionsAsync(int value);
        Task<int> GetNActionsAsync();
        Task<ActionProperties> GetPropertiesAsync();
        /// <summary>
        /// Disposing the returned IDisposable ends the subscription.
        /// </summary>
        ValueTask<IDisposable> WatchPropertiesChangedAsync(Action<Exception?, PropertyChanges<ActionProperties>> handler, bool emitOnCapturedContext = true, ObserverFlags flags = ObserverFlags.None);
        AccessibilityBusConnection Service { get; }
        ObjectPath Path { get; }
        ValueTask<IDisposable> WatchSignalAsync<TArg>(string sender, string @interface, ObjectPath path, string signal, MessageValueReader<TArg> reader, Action<Exception?, TArg> handler, bool emitOnCapturedContext, ObserverFlags flags);
        ValueTask<IDisposable> WatchSignalAsync(string sender, string @interface, ObjectPath path, string signal, Action<Exception?> handler, bool emitOnCapturedContext, ObserverFlags flags);
    }
}
