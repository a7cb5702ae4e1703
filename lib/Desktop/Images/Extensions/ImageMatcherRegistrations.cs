using Splat;

namespace Images.Core.Extensions;

/// <summary>Registers the search of images in images.</summary>
public static class ImageMatcherRegistrations
{
    /// <summary>Registers <see cref="IImageMatcher"/> as a lazy singleton.</summary>
    public static IMutableDependencyResolver RegisterImageMatcher(this IMutableDependencyResolver resolver)
    {
        ArgumentNullException.ThrowIfNull(resolver);
        resolver.RegisterLazySingleton<IImageMatcher>(() => new ImageMatcher());
        return resolver;
    }
}
