namespace Attain.Module.Help.Core;

/// <summary>
/// Contract shared by the utility services of the Help module.
/// </summary>
public interface IHelpCoreUtilityService
{
}
