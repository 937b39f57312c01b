/*
 * Static service locator. An AsyncLocal provider set with SetResolver overrides the process-wide
 * default set with SetDefaultResolver, and Current reads the flow value first. One of them must be
 * set before Resolve or ResolveMany, which otherwise throw DependencyException.
 */
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Threading;

namespace Microsoft.Extensions.DependencyInjection
{
    // This static class, despite recent belief otherwise, follows a congruent pattern to what Microsoft does to set their default service provide.
    // https://github.com/dotnet/runtime/blob/6072e4e775744afb8d28a612c033ed9a3934e62d/src/libraries/Microsoft.Extensions.DependencyInjection/src/ServiceProviderServiceExtensions.cs

    public sealed class Sfx
    {
            /// <summary>
            /// An AsyncLocal value flows into async work started after it is set. Changes made
            /// inside an awaited async method do not flow back to the caller.
            /// </summary>
            private static readonly AsyncLocal<IServiceProvider> _flowLocal = new AsyncLocal<IServiceProvider>();
            /// <summary>
            /// Shared by all threads; each call to SetDefaultResolver replaces it.
            /// </summary>
            private static IServiceProvider _default;
            public static IServiceProvider Current => _flowLocal.Value ?? _default;

            public static void SetDefaultResolver(IServiceProvider serviceProvider)
            {
                ArgumentNullException.ThrowIfNull(serviceProvider, nameof(serviceProvider));
                _default = serviceProvider;
            }

            public static void SetResolver(IServiceProvider serviceProvider)
            {
                ArgumentNullException.ThrowIfNull(serviceProvider, nameof(serviceProvider));
                _flowLocal.Value = serviceProvider;
            }

            public static T Resolve<T>()
            {
                var serviceProvider = Current;
                if (serviceProvider == null)
                {
                    throw new DependencyException("The dependency resolver is not set.");
                }

                Type dependencyType = typeof(T);
                // GetService returns null for an unregistered type, which the next check turns
                // into a DependencyException.
                var implementation = (T)serviceProvider.GetService(dependencyType);
                if (implementation == null)
                {
                    throw new DependencyException($"Unable to resolve an instance for the 'T' type.");
                }

                return implementation;
            }

            public static IEnumerable<T> ResolveMany<T>()
            {
                var serviceResovler = Current;
                if (serviceResovler == null)
                {
                    throw new DependencyException("The dependency resolver is not set.");
                }

                // Looks up IEnumerableFactory<T>, not IEnumerable<T>, so each contract needs its
                // own registered factory such as EnumerableFactory<T>.
                Type dependencyType = typeof(IEnumerableFactory<T>);
                if (serviceResovler.GetService(dependencyType) is IEnumerableFactory<T> serviceLocator)
                {
                    return serviceLocator.Get();
                }

                // Unlike Resolve, a missing factory gives null here instead of an exception, so
                // callers must check for null.
                return default;
            }
    }
}
