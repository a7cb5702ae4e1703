using System.Threading.Tasks;

namespace Activities.Desktop.Linux.Core;

internal static class BusTaskExtensions
{
    /// <summary>
    /// The bus completes its replies on its receive thread, where whatever awaits them goes on. The
    /// public async members end with this, so that their callers go on in the thread pool and may
    /// use the blocking members, which would otherwise wait on that same thread for ever.
    /// </summary>
    public static async Task<T> OffBusThread<T>(this Task<T> task)
    {
        var result = await task.ConfigureAwait(false);
        await Task.Yield();
        return result;
    }
}
