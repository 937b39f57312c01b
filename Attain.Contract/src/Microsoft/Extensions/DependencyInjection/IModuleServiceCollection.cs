/*
 * The service collection a module's Configure receives: the ordinary service collection (modules
 * call AddScoped, AddDbContext and AddHttpClient on it). A collection that also implements
 * IModuleBuilder lets the module turn dependency auto-discovery on or off.
 */
namespace Microsoft.Extensions.DependencyInjection;

public interface IModuleServiceCollection : IServiceCollection
{
}
