/*
 * Returns a provisioning provider for a given type string.
 */
namespace Attain.Contract.Providers.Provisioning;

public interface IUserProvisioningProviderFactory
{
    IUserProvisioningProvider Get(string type);
}
