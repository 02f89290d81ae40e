using System;
using System.Collections.Concurrent;

namespace Ozeki
{
    /// <summary>
    /// A small dependency container: each type is registered with a factory and resolved on demand.
    /// A singleton registration calls its factory once, on the first resolve, and hands out that
    /// instance afterwards; any other registration calls the factory on every resolve.
    /// </summary>
    public class DependencyContainer
    {
        private readonly ConcurrentDictionary<Type, Func<object>> _factories = new ConcurrentDictionary<Type, Func<object>>();

        /// <summary>
        /// Registers (or replaces) the factory of a type. The factory runs lazily, so it may read
        /// fields that are assigned after this call.
        /// </summary>
        public void AddDependency<T>(Func<T> factory, bool singleton)
        {
            Func<object> create = () => factory();
            if (singleton)
            {
                var instance = new Lazy<object>(create);
                create = () => instance.Value;
            }
            _factories[typeof(T)] = create;
        }

        /// <summary>
        /// Returns the instance registered for the type.
        /// </summary>
        /// <exception cref="InvalidOperationException">Nothing is registered for the type.</exception>
        public T Resolve<T>()
        {
            if (!_factories.TryGetValue(typeof(T), out Func<object> create))
            {
                throw new InvalidOperationException("No dependency is registered for " + typeof(T).FullName + ".");
            }
            return (T)create();
        }
    }
}
