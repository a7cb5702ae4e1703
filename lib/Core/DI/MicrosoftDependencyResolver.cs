using Microsoft.Extensions.DependencyInjection;
using Splat;

namespace Core.DI
{
    /// <summary>
    /// A Splat resolver backed by Microsoft.Extensions.DependencyInjection. It works in two stages:
    /// <list type="number">
    /// <item>Before the switch (<see cref="UseProvider"/>), Splat registrations become transient
    /// descriptors in the <see cref="IServiceCollection"/>: unkeyed without a contract, keyed by the
    /// contract string otherwise. Reads in this stage are answered from those descriptors in memory,
    /// running the Splat factories directly; descriptors added straight through MS-DI are only seen
    /// when they carry an instance.</item>
    /// <item>After the switch, reads go to the built provider. Registrations made then cannot reach
    /// the provider; they are kept in a side list that is read before the provider.</item>
    /// </list>
    /// </summary>
    /// <remarks>
    /// Splat's RegisterConstant and RegisterLazySingleton are extension methods that call
    /// <see cref="Register"/> with a factory that always returns the one instance, so every
    /// descriptor is transient, yet consumers get that one instance. As with any transient,
    /// the root provider keeps a disposable result for disposal each time it is resolved.
    /// </remarks>
    public sealed class MicrosoftDependencyResolver : IDependencyResolver
    {
        private readonly object _lock = new();
        private readonly Dictionary<ServiceDescriptor, Func<object?>> _factories = new(ReferenceEqualityComparer.Instance);
        private readonly List<(Type Type, string? Key, Func<object?> Factory)> _late = [];
        private readonly List<(Type Type, string? Key, Action<IDisposable> Callback)> _callbacks = [];
        private IServiceCollection? _services;
        private IServiceProvider? _provider;

        /// <summary>A resolver that registers into <paramref name="services"/> until the switch.</summary>
        public MicrosoftDependencyResolver(IServiceCollection services) =>
            _services = services ?? throw new ArgumentNullException(nameof(services));

        /// <summary>A resolver that reads from an already built <paramref name="provider"/>.</summary>
        public MicrosoftDependencyResolver(IServiceProvider provider) => UseProvider(provider);

        /// <summary>
        /// Switches reads to <paramref name="provider"/>, built from the collection this resolver
        /// filled. Registrations made later go to the side list.
        /// </summary>
        public void UseProvider(IServiceProvider provider)
        {
            ArgumentNullException.ThrowIfNull(provider);
            lock (_lock)
            {
                _provider = provider;
                _services = null;
                _factories.Clear();
            }
        }

        /// <inheritdoc />
        public object? GetService(Type? serviceType, string? contract = null)
        {
            var (type, key) = Normalize(serviceType, contract);
            Func<object?>? factory;
            IServiceProvider? provider;
            lock (_lock)
            {
                factory = _late.FindLast(r => r.Type == type && r.Key == key).Factory
                          ?? LocalFactories(type, key).LastOrDefault();
                provider = _provider;
            }

            if (factory is not null)
            {
                return factory();
            }

            if (provider is null)
            {
                return null;
            }

            var service = key is null ? provider.GetService(type) : (provider as IKeyedServiceProvider)?.GetKeyedService(type, key);
            return serviceType is null && service is NullServiceType wrapped ? wrapped.Factory() : service;
        }

        /// <inheritdoc />
        public IEnumerable<object> GetServices(Type? serviceType, string? contract = null)
        {
            var (type, key) = Normalize(serviceType, contract);
            List<Func<object?>> factories;
            IServiceProvider? provider;
            lock (_lock)
            {
                factories = LocalFactories(type, key).ToList();
                factories.AddRange(_late.Where(r => r.Type == type && r.Key == key).Select(r => r.Factory));
                provider = _provider;
            }

            IEnumerable<object?> built = provider is null ? []
                : key is null ? provider.GetServices(type)
                : provider is IKeyedServiceProvider ? provider.GetKeyedServices(type, key)
                : [];
            var services = built.Select(s => serviceType is null && s is NullServiceType wrapped ? wrapped.Factory() : s)
                .Concat(factories.Select(f => f()));
            return services.Where(s => s is not null).Select(s => s!).ToList();
        }

        /// <inheritdoc />
        public bool HasRegistration(Type? serviceType, string? contract = null)
        {
            var (type, key) = Normalize(serviceType, contract);
            IServiceProvider? provider;
            lock (_lock)
            {
                if (_late.Exists(r => r.Type == type && r.Key == key) || _services?.Any(d => Matches(d, type, key)) == true)
                {
                    return true;
                }

                provider = _provider;
            }

            return provider is not null && ProviderHas(provider, type, key);
        }

        /// <inheritdoc />
        public void Register(Func<object?> factory, Type? serviceType, string? contract = null)
        {
            ArgumentNullException.ThrowIfNull(factory);
            var (type, key) = Normalize(serviceType, contract);
            Func<object?> produce = serviceType is null ? () => new NullServiceType(factory) : factory;
            List<Action<IDisposable>> callbacks;
            lock (_lock)
            {
                if (_services is null)
                {
                    _late.Add((type, key, factory));
                }
                else
                {
                    var descriptor = key is null
                        ? new ServiceDescriptor(type, _ => produce()!, ServiceLifetime.Transient)
                        : new ServiceDescriptor(type, key, (_, _) => produce()!, ServiceLifetime.Transient);
                    _services.Add(descriptor);
                    _factories[descriptor] = factory;
                }

                callbacks = _callbacks.Where(c => c.Type == type && c.Key == key).Select(c => c.Callback).ToList();
            }

            callbacks.ForEach(c => c(Unsubscriber(type, key, c)));
        }

        /// <inheritdoc />
        /// <exception cref="InvalidOperationException">After the switch, when the only registration
        /// is inside the built provider, which cannot be changed.</exception>
        public void UnregisterCurrent(Type? serviceType, string? contract = null)
        {
            var (type, key) = Normalize(serviceType, contract);
            lock (_lock)
            {
                var late = _late.FindLastIndex(r => r.Type == type && r.Key == key);
                if (late >= 0)
                {
                    _late.RemoveAt(late);
                    return;
                }

                if (_services is not null)
                {
                    var descriptor = _services.LastOrDefault(d => Matches(d, type, key));
                    if (descriptor is not null)
                    {
                        _services.Remove(descriptor);
                        _factories.Remove(descriptor);
                    }

                    return;
                }
            }

            ThrowIfInProvider(type, key);
        }

        /// <inheritdoc />
        /// <exception cref="InvalidOperationException">After the switch, when the built provider
        /// holds a registration, which cannot be removed.</exception>
        public void UnregisterAll(Type? serviceType, string? contract = null)
        {
            var (type, key) = Normalize(serviceType, contract);
            lock (_lock)
            {
                if (_services is not null)
                {
                    foreach (var descriptor in _services.Where(d => Matches(d, type, key)).ToList())
                    {
                        _services.Remove(descriptor);
                        _factories.Remove(descriptor);
                    }
                }
            }

            ThrowIfInProvider(type, key);
            lock (_lock)
            {
                _late.RemoveAll(r => r.Type == type && r.Key == key);
            }
        }

        /// <summary>
        /// Calls <paramref name="callback"/> once now when the type and contract are registered
        /// already, then once for every later registration of them, until the result is disposed.
        /// </summary>
        public IDisposable ServiceRegistrationCallback(Type serviceType, string? contract, Action<IDisposable> callback)
        {
            ArgumentNullException.ThrowIfNull(callback);
            var (type, key) = Normalize(serviceType, contract);
            lock (_lock)
            {
                _callbacks.Add((type, key, callback));
            }

            var unsubscriber = Unsubscriber(type, key, callback);
            if (HasRegistration(serviceType, contract))
            {
                callback(unsubscriber);
            }

            return unsubscriber;
        }

        /// <summary>
        /// Forgets the side registrations and the callbacks. The provider is left alone: it belongs
        /// to whoever built it.
        /// </summary>
        public void Dispose()
        {
            lock (_lock)
            {
                _late.Clear();
                _callbacks.Clear();
                _factories.Clear();
            }
        }

        private static (Type Type, string? Key) Normalize(Type? serviceType, string? contract) =>
            (serviceType ?? typeof(NullServiceType), string.IsNullOrEmpty(contract) ? null : contract);

        private static bool Matches(ServiceDescriptor descriptor, Type type, string? key) =>
            descriptor.ServiceType == type && Equals(descriptor.ServiceKey, key);

        private static bool ProviderHas(IServiceProvider provider, Type type, string? key) => key is null
            ? provider.GetService<IServiceProviderIsService>()?.IsService(type) ?? provider.GetService(type) is not null
            : provider.GetService<IServiceProviderIsKeyedService>()?.IsKeyedService(type, key) == true;

        /// <summary>
        /// Before the switch: the factories of the matching descriptors, in registration order. A
        /// descriptor added through MS-DI counts only when it holds an instance.
        /// </summary>
        private IEnumerable<Func<object?>> LocalFactories(Type type, string? key)
        {
            foreach (var descriptor in _services?.Where(d => Matches(d, type, key)) ?? [])
            {
                if (_factories.TryGetValue(descriptor, out var factory))
                {
                    yield return factory;
                }
                else if ((descriptor.IsKeyedService ? descriptor.KeyedImplementationInstance : descriptor.ImplementationInstance) is { } instance)
                {
                    yield return () => instance;
                }
            }
        }

        private void ThrowIfInProvider(Type type, string? key)
        {
            IServiceProvider? provider;
            lock (_lock)
            {
                provider = _services is null ? _provider : null;
            }

            if (provider is not null && ProviderHas(provider, type, key))
            {
                throw new InvalidOperationException(
                    $"{type} ({(key is null ? "no contract" : $"contract '{key}'")}) is registered in the built service provider, " +
                    "which cannot be changed after the switch; " +
                    "only registrations made through Splat after the switch can be removed.");
            }
        }

        private IDisposable Unsubscriber(Type type, string? key, Action<IDisposable> callback) =>
            new Unsubscribe(() =>
            {
                lock (_lock)
                {
                    _callbacks.Remove((type, key, callback));
                }
            });

        /// <summary>Runs an action when disposed.</summary>
        private sealed class Unsubscribe(Action action) : IDisposable
        {
            public void Dispose() => action();
        }
    }
}
