namespace Attain.Module.AI.Core
{
    /// <summary>
    /// Contract shared by the services of the AI module.
    /// </summary>
    public interface IAiCoreUtilityService
    {
    }
}
