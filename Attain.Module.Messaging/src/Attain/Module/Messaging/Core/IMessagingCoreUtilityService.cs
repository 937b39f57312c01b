namespace Attain.Module.Messaging.Core;

/// <summary>
/// Contract shared by the services of the Messaging module.
/// </summary>
public interface IMessagingCoreUtilityService
{
}
