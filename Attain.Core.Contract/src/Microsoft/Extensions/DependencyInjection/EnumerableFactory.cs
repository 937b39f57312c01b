/*
 * Wraps a fixed collection so it can be registered as IEnumerableFactory<TContract>.
 * Sfx.ResolveMany resolves that interface and returns what Get gives back.
 */
using Microsoft.Extensions.DependencyInjection;
using System.Collections.Generic;

namespace Microsoft.Extensions.DependencyInjection
{
    /// <summary>
    /// This concrete class implementation provides a public interface contract that served as an efficient and generically typed means to ask a consumer-supplied private backing field/constant for its pre-defined collection.
    /// </summary>
    /// <typeparam name="TContract"></typeparam>
    public class EnumerableFactory<TContract> : IEnumerableFactory<TContract>
    {
        private readonly IEnumerable<TContract> _instances;

        public EnumerableFactory(IEnumerable<TContract> instances)
        {
            // Stored without a copy or null check. Get returns this same reference, including null
            // if null was passed.
            _instances = instances;
        }

        /// <summary>
        /// Returns the pre-defined collection from a consumer's private backing field/property.
        /// </summary>
        /// <returns>System.Colleciton.Generic.IEnumerable<typeparamref name="TContract" /></returns>
        public IEnumerable<TContract> Get() => _instances;
    }
}
