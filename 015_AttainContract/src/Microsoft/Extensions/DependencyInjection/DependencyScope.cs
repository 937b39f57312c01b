/*
 * Declared in the Microsoft.Extensions.DependencyInjection namespace, so it is visible wherever
 * that namespace is imported. Its numbers run in the opposite order from ServiceLifetime, where
 * Singleton is 0, so it must be mapped by name and not by number.
 */
namespace Microsoft.Extensions.DependencyInjection;

public enum DependencyScope
{
    Transient = 0,
    Scoped = 1,
    Singleton = 2,
}
