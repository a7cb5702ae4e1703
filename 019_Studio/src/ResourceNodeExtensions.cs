/*
 * Looks up a resource by key for the running application's current theme variant.
 */
using Avalonia;
using Avalonia.Controls;

namespace Studio;

internal static class ResourceNodeExtensions
{
	internal static object? GetResource(this IResourceNode resourceProvider, object key)
	{
		resourceProvider.TryGetResource(key, Application.Current?.ActualThemeVariant, out var value);
		return value;
	}
}
