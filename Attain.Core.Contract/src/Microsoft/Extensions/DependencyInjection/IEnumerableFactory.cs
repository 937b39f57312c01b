/*
 * Declares a factory yielding a sequence of contracts, covariant so that an
 * IEnumerableFactory<Derived> can serve as one of Base. It also declares a type exposing its
 * interfaced Type.
 */
namespace Microsoft.Extensions.DependencyInjection
{
    using System;
    using System.Collections.Generic;

    public interface IEnumerableFactory<out TContract>
    {
        IEnumerable<TContract> Get();
    }

    public interface IServiceExport
    {
        Type InterfacedType { get; }
    }
}
