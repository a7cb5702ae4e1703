using Microsoft.Extensions.DependencyInjection;
using ReactiveUI;
using Studio.ViewModels.SettingsScreen;

namespace Studio.ViewModels;

/// <summary>The Studio's view models in its container: the main one is also the screen host.</summary>
public static class ViewModelRegistrations
{
    public static IServiceCollection AddViewModels(this IServiceCollection services)
        => services.AddSingleton<MainViewModel>()
                   .AddSingleton<IScreen>(provider => provider.GetRequiredService<MainViewModel>())
                   .AddTransient<SettingsScreenViewModel>()
                   .AddTransient<AboutProductViewModel>()
                   .AddTransient<ActivationViewModel>();
}
