namespace Attain.Module.Communication.Core;

/// <summary>
/// Contract shared by the services of the Communication module.
/// </summary>
public interface ICommunicationCoreUtilityService
{
}
