/*
 * Declares awaitable queries and commands on a remote component's geometry, focus, layering,
 * transparency and scrolling, addressed through Service and Path. Position and extent calls take a
 * coordType alongside the coordinates. The setters and scroll calls report their result as a bool.
 */
using System;
using System.Buffers;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Tmds.DBus.Protocol;

namespace Activities.Desktop.Linux.Core
{
    interface IComponent
    {
        Task<bool> ContainsAsync(int x, int y, uint coordType);
        /// <summary>
        /// The result pairs a bus name with an object path, which together locate the accessible
        /// found at that point.
        /// </summary>
        Task<(string Name, ObjectPath Path)> GetAccessibleAtPointAsync(int x, int y, uint coordType);
        Task<(int X, int Y, int Width, int Height)> GetExtentsAsync(uint coordType);
        Task<(int X, int Y)> GetPositionAsync(uint coordType);
        Task<(int Width, int Height)> GetSizeAsync();
        Task<uint> GetLayerAsync();
        Task<short> GetMdizOrderAsync();
        Task<bool> GrabFocusAsync();
        Task<double> GetAlphaAsync();
        Task<bool> SetExtentsAsync(int x, int y, int width, int height, uint coordType);
        Task<bool> SetPositionAsync(int x, int y, uint coordType);
        /// <summary>
        /// Unlike the position and extent setters, this takes no coordType.
        /// </summary>
        Task<bool> SetSizeAsync(int width, int height);
        Task<bool> ScrollToAsync(uint type);
        Task<bool> ScrollToPointAsync(uint coordType, int x, int y);
        AccessibilityBusConnection Service { get; }
        ObjectPath Path { get; }
        ValueTask<IDisposable> WatchSignalAsync<TArg>(string sender, string @interface, ObjectPath path, string signal, MessageValueReader<TArg> reader, Action<Exception?, TArg> handler, bool emitOnCapturedContext, ObserverFlags flags);
        ValueTask<IDisposable> WatchSignalAsync(string sender, string @interface, ObjectPath path, string signal, Action<Exception?> handler, bool emitOnCapturedContext, ObserverFlags flags);
    }
}
