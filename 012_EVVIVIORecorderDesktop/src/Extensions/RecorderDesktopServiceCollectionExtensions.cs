/*
 * Extension methods that register the recorder's desktop services in a dependency injection
 * container, each returning the same collection so calls can be chained. Application options are
 * built from the run options, the web action listener and web browser picker are registered under
 * Web mode, and the Linux desktop picker is registered only on Linux. The Windows listener,
 * Windows picker and Citrix picker methods return the collection without registering anything.
 */
using BR.Recorder;

using CommandLine;

using Desktop.Core;
using Desktop.InputHooks;

using Images.Core;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

using EVVIVIO.Recorder.Actions.Listeners;
using EVVIVIO.Recorder.CommandLine;
using EVVIVIO.Recorder.Desktop.Pickers;
using EVVIVIO.Recorder.Extensions;
using EVVIVIO.Recorder.Options;

using System.Runtime.CompilerServices;

using Web.Core.VisualProvider;

namespace EVVIVIO.Recorder.Desktop.Extensions;

public static class RecorderDesktopServiceCollectionExtensions
{
    public static IServiceCollection AddRecorderApplicationOptions(this IServiceCollection services, RunOptions runOptions)
    {
        services.TryAddSingleton<IRecorderApplicationOptionsSerializer, RecorderApplicationOptionsJsonSerializer>();
        // The factory runs on first resolution, deserializing the ApplicationOptions text captured
        // from runOptions. TryAdd keeps any earlier registration of either type.
        services.TryAddSingleton<IRecorderApplicationOptions>(provider =>
            provider.GetRequiredService<IRecorderApplicationOptionsSerializer>()
                    .Deserialize(runOptions.ApplicationOptions));
        return services;
    }

    public static IServiceCollection AddWindowsActionListener(this IServiceCollection services)
    {
        return services;
    }

    public static IServiceCollection AddWebActionListener(this IServiceCollection services)
    {   
        // The listener is registered under Web mode, the same mode used for the browser element
        // picker.
        return services.AddActionListener<WebActionListener>(RecorderOrPickerMode.Web);
    }

    public static IServiceCollection AddWindowsDesktopElementPicker(this IServiceCollection services)
    {
        return services;
    }

    public static IServiceCollection AddLinuxDesktopElementPicker(this IServiceCollection services)
    {
        // On other operating systems neither the Linux provider nor the picker is registered.
        if (OperatingSystem.IsLinux())
        {
            services.TryAddSingleton<Activities.Desktop.Linux.Core.LinuxVisualProvider>();
            services.AddElementPicker<LinuxDesktopElementPicker>(RecorderOrPickerMode.Desktop);
        }
        
        return services;
    }

    public static IServiceCollection AddWebBrowserElementPicker(this IServiceCollection services)
    {
        // AddSingleton, unlike TryAdd, keeps every registration, so all four providers resolve as
        // an enumerable of WebVisualProviderBase in this order. Calling the method twice adds them
        // again.
        services.AddSingleton<WebVisualProviderBase, Activities.Web.Core.ChromeBrowserProvider>();
        services.AddSingleton<WebVisualProviderBase, Activities.Web.Core.FirefoxBrowserProvider>();
        services.AddSingleton<WebVisualProviderBase, Activities.Web.Core.YandexBrowserProvider>();
        services.AddSingleton<WebVisualProviderBase, Activities.Web.Core.WebCoreBrowserProvider>();
        services.TryAddSingleton<CompositeWebProvider>();
        services.AddElementPicker<WebBrowserElementPicker>(RecorderOrPickerMode.Web);
        return services;
    }

    public static IServiceCollection AddCitrixElementPickers(this IServiceCollection services)
    {
        return services;
    }
}
