using Splat;

namespace Evvivio.Common.Extensions
{
    public static class RequiredServiceResolverExtensions
    {
        /// <summary>
        /// Like Splat's GetService, but throws <see cref="InvalidOperationException"/> instead of
        /// returning null when nothing is registered for the type and contract.
        /// </summary>
        public static T GetRequiredService<T>(this IReadonlyDependencyResolver resolver, string? contract = null)
        {
            ArgumentNullException.ThrowIfNull(resolver);

            return resolver.GetService<T>(contract)
                   ?? throw new InvalidOperationException(contract is null
                       ? $"No service of type {typeof(T).FullName} is registered."
                       : $"No service of type {typeof(T).FullName} is registered with the contract '{contract}'.");
        }
    }
}
