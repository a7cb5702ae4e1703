using BR.Recorder;

using EVVIVIO.Recorder.Actions.Listeners;
using EVVIVIO.Recorder.Picker;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

using System;

namespace EVVIVIO.Recorder.Extensions
{
    public static class RecorderServiceCollectionExtensions
    {
        /// <summary>Registers <typeparamref name="T"/> as the action listener of <paramref name="mode"/>; each listener made is new.</summary>
        public static IServiceCollection AddActionListener<T>(this IServiceCollection services, RecorderOrPickerMode mode)
            where T : class, IActionListener
        {
            services.TryAddTransient<T>();
            services.TryAddSingleton<IActionListenerFactory, ActionListenerFactory>();
            services.AddSingleton(provider => new ActionListenerRegistration(mode, new ServiceProviderFactory<T>(provider)));
            return services;
        }

        /// <summary>Registers <typeparamref name="T"/> as the element picker of <paramref name="mode"/>.</summary>
        public static IServiceCollection AddElementPicker<T>(this IServiceCollection services, RecorderOrPickerMode mode)
            where T : class, IElementPicker
        {
            services.TryAddSingleton<T>();
            services.TryAddSingleton<IElementPickerFactory, ElementPickerFactory>();
            services.AddSingleton(provider => new ElementPickerRegistration(mode, new ServiceProviderFactory<T>(provider)));
            return services;
        }

        /// <summary>Registers <typeparamref name="T"/> and the <see cref="IAbstractFactory{T}"/> that makes it.</summary>
        public static IServiceCollection AddAbstractFactory<T>(this IServiceCollection services)
            where T : class
        {
            services.TryAddTransient<T>();
            services.TryAddSingleton<IAbstractFactory<T>>(provider => new ServiceProviderFactory<T>(provider));
            return services;
        }

        /// <summary>Makes <typeparamref name="T"/> from the container, as it is registered.</summary>
        private sealed class ServiceProviderFactory<T>(IServiceProvider provider) : IAbstractFactory<T>
            where T : notnull
        {
            public T Create() => provider.GetRequiredService<T>();
        }
    }
}
