/*
 * Lets a sequence of tasks be awaited as one, giving their results in input order.
 */
namespace Evvivio.Common.Extensions
{
    public static class TaskEnumerableExtensions
    {
        public static Task<T[]> WhenAll<T>(this IEnumerable<Task<T>> tasks) => Task.WhenAll(tasks);
    }
}
