/*
 * Registers the MessageBox and InputBox classes as lazy singletons, so each is built on first
 * resolve and reused after that, and returns the same resolver so calls can chain.
 */
using BR.Core;
using Splat;

namespace Interactive.Runner
{
    public static class InteractiveRunnerResolverExtensions
    {
        public static IMutableDependencyResolver RegisterInteractiveRunner(this IMutableDependencyResolver resolver)
        {
            resolver.RegisterLazySingleton<IMessageBox>(() => new Interactive.Runner.MessageBox());
            resolver.RegisterLazySingleton<IInputBox>(() => new Interactive.Runner.InputBox());

            return resolver;
        }
    }
}
