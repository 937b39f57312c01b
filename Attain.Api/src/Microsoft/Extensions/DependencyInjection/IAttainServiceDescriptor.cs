/*
 * Exposes a registered service's implementing type, declared in the DI namespace so files
 * importing that namespace see it without another using.
 */
using System;

namespace Microsoft.Extensions.DependencyInjection
{
    public interface IAttainServiceDescriptor
    {
        Type ImplementationType { get; }
    }
}
