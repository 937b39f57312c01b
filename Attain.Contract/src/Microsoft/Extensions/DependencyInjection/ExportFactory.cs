/*
 * A holder that resolves TType from the service provider it was built with each time Value is
 * read; it caches no instance of its own.
 */
using System;

namespace Microsoft.Extensions.DependencyInjection {

    /// <summary>
    /// Resolves a new instance of the given type from the service provider on each access.
    /// </summary>
    /// <typeparam name="TType">Resolved type.</typeparam>
    [Export]
    public class ExportFactory<TType> where TType : notnull {

        private readonly IServiceProvider _services;

        /// <summary>
        /// Resolved instance.
        /// </summary>
        public TType Value {
            get {
                // GetRequiredService throws when TType is not registered. Whether a new object
                // comes back depends on the registered lifetime, since a singleton returns the
                // same instance every time.
                return _services.GetRequiredService<TType>();
            }
        }

        public ExportFactory(IServiceProvider services) {
            _services = services;
        }
    }
}
