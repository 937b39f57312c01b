/*
 * Registers a service through a factory while keeping the concrete implementation type that a
 * factory registration leaves unset, readable only through IAttainServiceDescriptor's explicit
 * implementation.
 */
using System.Diagnostics.CodeAnalysis;

namespace Microsoft.Extensions.DependencyInjection;

public class AttainServiceDescriptor : ServiceDescriptor, IAttainServiceDescriptor
{
    private Type _implementedType;

    public AttainServiceDescriptor(Type serviceType, [DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicConstructors)] Type implementationType, Func<IServiceProvider, object> factory, ServiceLifetime lifetime)
        : base(serviceType, factory, lifetime)
    {
        _implementedType = implementationType;
    }

    Type IAttainServiceDescriptor.ImplementationType => _implementedType;
}
