/*
 * Metadata contract giving the target string an action target handler is registered under.
 */
namespace Attain.Module.Hub.Configuration;

public interface IHubActionTargetExport
{
    string Target { get; }
}
