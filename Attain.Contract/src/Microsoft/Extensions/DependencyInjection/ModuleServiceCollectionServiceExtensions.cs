/*
 * Fluent switches that turn dependency auto-discovery on or off for a module service collection
 * and hand the same collection back for chaining.
 */
using Attain.Contract.Configuration;

namespace Microsoft.Extensions.DependencyInjection {
    /// <summary>
    /// Both methods call AutoDiscoverDependencies on the builder and differ only in the flag they
    /// pass.
    /// </summary>
    public static class ModuleServiceCollectionServiceExtensions {

        /// <summary>
        /// Disables autodiscovery of dependencies. The IModuleBuilder will not automatically discover any dependencies
        /// and look for some in specific locations (while respecting IDependencyResolver tags).
        /// </summary>
        /// <param name="services">Services to disable auto discover on. ("this")</param>
        /// <returns>The same services collection as a fluency convenience.</returns>
        public static IModuleServiceCollection DisableAutoDiscoverDependencies(this IModuleServiceCollection services) {
            (services as IModuleBuilder)?.AutoDiscoverDependencies(false);

            // When the collection does not also implement IModuleBuilder, the conditional call
            // does nothing, so the setting stays as it was and no error is raised.
            return services;
        }

        /// <summary>
        /// Enables autodiscovery of dependencies. The IModuleBuilder will automatically discover any dependencies
        /// and look for some in specific locations (while respecting IDependencyResolver tags).
        /// </summary>
        /// <param name="services">Services to enable auto discover on. ("this")</param>
        /// <returns>The same services collection as a fluency convenience.</returns>
        public static IModuleServiceCollection EnableAutoDiscoverDependencies(this IModuleServiceCollection services) {
            (services as IModuleBuilder)?.AutoDiscoverDependencies(true);

            // The same silent no-op applies here when the collection is not an IModuleBuilder.
            return services;
        }
    }
}
