namespace Attain.Module.Sources.Core;

/// <summary>
/// Contract shared by the services of the Sources module.
/// </summary>
public interface ISourcesCoreUtilityService
{
}
