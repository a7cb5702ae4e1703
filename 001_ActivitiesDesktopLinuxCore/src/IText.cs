/*
 * Declares awaitable read, selection, attribute and scrolling calls on a remote text object,
 * addressed through Service and Path. Text is located by integer offsets, usually as a start and
 * end pair. Many lookups return start and end offsets along with the string, so callers learn the
 * span that was actually matched. Properties can be read as one TextProperties snapshot or
 * followed through WatchPropertiesChangedAsync.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Tmds.DBus.Protocol;

namespace Activities.Desktop.Linux.Core
{
    interface IText
    {
        /// <summary>
        /// Returns the item found at offset together with the start and end offsets that bound it.
        /// </summary>
        Task<(string Item, int StartOffset, int EndOffset)> GetStringAtOffsetAsync(int offset, uint granularity);
        Task<string> GetTextAsync(int startOffset, int endOffset);
        Task<bool> SetCaretOffsetAsync(int offset);
        Task<(string Text, int StartOffset, int EndOffset)> GetTextBeforeOffsetAsync(int offset, uint type);
        Task<(string Text, int StartOffset, int EndOffset)> GetTextAtOffsetAsync(int offset, uint type);
        Task<(string Text, int StartOffset, int EndOffset)> GetTextAfterOffsetAsync(int offset, uint type);
        Task<int> GetCharacterAtOffsetAsync(int offset);
        Task<string> GetAttributeValueAsync(int offset, string attributeName);
        Task<(Dictionary<string, string> Attributes, int StartOffset, int EndOffset)> GetAttributesAsync(int offset);
        Task<Dictionary<string, string>> GetDefaultAttributesAsync();
        Task<(int X, int Y, int Width, int Height)> GetCharacterExtentsAsync(int offset, uint coordType);
        Task<int> GetOffsetAtPointAsync(int x, int y, uint coordType);
        /// <summary>
        /// Selections are numbered, and selectionNum in the selection calls below picks one of
        /// them.
        /// </summary>
        Task<int> GetNSelectionsAsync();
        Task<(int StartOffset, int EndOffset)> GetSelectionAsync(int selectionNum);
        Task<bool> AddSelectionAsync(int startOffset, int endOffset);
        Task<bool> RemoveSelectionAsync(int selectionNum);
        Task<bool> SetSelectionAsync(int selectionNum, int startOffset, int endOffset);
        Task<(int X, int Y, int Width, int Height)> GetRangeExtentsAsync(int startOffset, int endOffset, uint coordType);
        /// <summary>
        /// Each element carries its offsets and substring plus a VariantValue, whose type the
        /// caller must inspect before reading it.
        /// </summary>
        Task<(int StartOffset, int EndOffset, string SubString, VariantValue Content)[]> GetBoundedRangesAsync(int x, int y, int width, int height, uint coordType, uint xClipType, uint yClipType);
        Task<(Dictionary<string, string> Attributes, int StartOffset, int EndOffset)> GetAttributeRunAsync(int offset, bool includeDefaults);
        Task<Dictionary<string, string>> GetDefaultAttributeSetAsync();
        Task<bool> ScrollSubstringToAsync(int startOffset, int endOffset, uint type);
        Task<bool> ScrollSubstringToPointAsync(int startOffset, int endOffset, uint type, int x, int y);
        Task SetCharacterCountAsync(int value);
        Task<int> GetCharacterCountAsync();
        Task<int> GetCaretOffsetAsync();
        Task<TextProperties> GetPropertiesAsync();
        /// <summary>
        /// Disposing the returned IDisposable ends the subscription.
        /// </summary>
        ValueTask<IDisposable> WatchPropertiesChangedAsync(Action<Exception?, PropertyChanges<TextProperties>> handler, bool emitOnCapturedContext = true, ObserverFlags flags = ObserverFlags.None);
        AccessibilityBusConnection Service { get; }
        ObjectPath Path { get; }
        /// <summary>
        /// The generic overload decodes the signal's argument with reader before calling handler.
        /// The overload below is for signals that carry no argument.
        /// </summary>
        ValueTask<IDisposable> WatchSignalAsync<TArg>(string sender, string @interface, ObjectPath path, string signal, MessageValueReader<TArg> reader, Action<Exception?, TArg> handler, bool emitOnCapturedContext, ObserverFlags flags);
        ValueTask<IDisposable> WatchSignalAsync(string sender, string @interface, ObjectPath path, string signal, Action<Exception?> handler, bool emitOnCapturedContext, ObserverFlags flags);
    }
}
