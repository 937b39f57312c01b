/*
 * A provider exposes its type, a settable log file name, and both sync and async provisioning
 * calls.
 */
namespace Attain.Contract.Providers.Provisioning;

public interface IUserProvisioningProvider
{
    string Type { get; }
    string FlatLogFile { get; set; }

    void Provision();
    Task ProvisionAsync();
}
