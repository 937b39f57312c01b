/*
 * Declared in the Microsoft.Extensions.DependencyInjection namespace, so it is visible wherever
 * that namespace is imported. Its numbers run in the opposite order from ServiceLifetime, where
 * Singleton is 0, so it must be mapped by name and not by number.
 * The other names are aliases of these three numbers (an alias equals its number, so discovery,
 * which tests Synchronized and Blended, maps Transient and Scoped exports as before):
 * Synchronized and Traveler are Transient; Blended and the per-request/context names are Scoped;
 * Application and SingleInstance are Singleton.
 */
namespace Microsoft.Extensions.DependencyInjection;

public enum DependencyScope
{
    Transient = 0,
    Scoped = 1,
    Singleton = 2,

    Synchronized = Transient,
    Traveler = Transient,

    Blended = Scoped,
    Context = Scoped,
    Request = Scoped,
    RequestScoped = Scoped,
    InstancePerRequest = Scoped,
    Instance = Scoped,
    Self = Scoped,
    Shared = Scoped,
    Shell = Scoped,
    None = Scoped,

    Application = Singleton,
    SingleInstance = Singleton,
}
