/*
 * A single switch takes a bool that turns automatic discovery of dependencies on or off.
 */
namespace Attain.Contract.Configuration;

public interface IModuleBuilder
{
    void AutoDiscoverDependencies(bool auto);
}
