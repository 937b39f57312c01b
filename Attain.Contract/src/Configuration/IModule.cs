using Microsoft.Extensions.DependencyInjection;

namespace Attain.Contract.Configuration;

/// <summary>
/// If your module has dependencies on special things, implement this interface and specify
/// the dependency in the AttainPackageDependencies attribute.
/// </summary>
public interface IModule
{
    /// <summary>
    /// When the module is being started this function will be called.
    /// </summary>
    /// <param name="services">Services.</param>
    void Configure(IModuleServiceCollection services);
}
