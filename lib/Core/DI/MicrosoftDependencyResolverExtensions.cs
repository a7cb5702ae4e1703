using Microsoft.Extensions.DependencyInjection;
using Splat;

namespace Core.DI
{
    /// <summary>
    /// Points Splat's <see cref="Locator"/> at Microsoft.Extensions.DependencyInjection, in place of
    /// the Splat.Microsoft.Extensions.DependencyInjection package. Call the collection overload
    /// before the Splat registrations, build the provider, then call the provider overload.
    /// </summary>
    public static class MicrosoftDependencyResolverExtensions
    {
        /// <summary>
        /// Makes Splat register into <paramref name="services"/>: from here on
        /// <c>Locator.CurrentMutable</c> registrations become descriptors that the built provider
        /// serves too, and Splat reads are answered from them until the provider overload is called.
        /// Splat's own defaults (logging and the like) are registered at once.
        /// </summary>
        public static void UseEvvivioStudioMicrosoftDependencyResolver(this IServiceCollection services)
        {
            ArgumentNullException.ThrowIfNull(services);
            var resolver = new MicrosoftDependencyResolver(services);
            Locator.SetLocator(resolver);
            resolver.InitializeSplat();
        }

        /// <summary>
        /// Makes Splat read from the built <paramref name="provider"/>. The resolver set by the
        /// collection overload is switched in place, so code that kept a reference to it (as
        /// <c>SplatRegistrations.SetupIOC</c> does) reads from the provider too. Splat registrations
        /// made after this call still work but are kept beside the provider: Splat sees them, MS-DI
        /// consumers do not.
        /// </summary>
        public static void UseEvvivioStudioMicrosoftDependencyResolver(this IServiceProvider provider)
        {
            ArgumentNullException.ThrowIfNull(provider);
            if (Locator.GetLocator() is MicrosoftDependencyResolver resolver)
            {
                resolver.UseProvider(provider);
            }
            else
            {
                Locator.SetLocator(new MicrosoftDependencyResolver(provider));
            }
        }
    }
}
