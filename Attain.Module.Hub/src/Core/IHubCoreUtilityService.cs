namespace Attain.Module.Hub.Core;

/// <summary>
/// Contract shared by the services and utility services of the Hub module.
/// </summary>
public interface IHubCoreUtilityService
{
}
