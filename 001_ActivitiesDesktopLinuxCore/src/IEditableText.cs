/*
 * Declares awaitable edit operations on a remote text object, addressed through Service and Path.
 * Positions are integer offsets. Every call except CopyTextAsync returns a bool result.
 */
using System;
using System.Buffers;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Tmds.DBus.Protocol;

namespace Activities.Desktop.Linux.Core
{
    interface IEditableText
    {
        Task<bool> SetTextContentsAsync(string newContents);
        /// <summary>
        /// The text and its length are passed as separate arguments, so the call does not derive
        /// the length from the text.
        /// </summary>
        Task<bool> InsertTextAsync(int position, string text, int length);
        Task CopyTextAsync(int startPos, int endPos);
        Task<bool> CutTextAsync(int startPos, int endPos);
        Task<bool> DeleteTextAsync(int startPos, int endPos);
        Task<bool> PasteTextAsync(int position);
        AccessibilityBusConnection Service { get; }
        ObjectPath Path { get; }
        ValueTask<IDisposable> WatchSignalAsync<TArg>(string sender, string @interface, ObjectPath path, string signal, MessageValueReader<TArg> reader, Action<Exception?, TArg> handler, bool emitOnCapturedContext, ObserverFlags flags);
        ValueTask<IDisposable> WatchSignalAsync(string sender, string @interface, ObjectPath path, string signal, Action<Exception?> handler, bool emitOnCapturedContext, ObserverFlags flags);
    }
}
