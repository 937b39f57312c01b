namespace Attain.Api.Configuration
{
    /// <summary>
    /// Marks an action whose result is serialized as it is, not wrapped in an AttainResponse.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class NoAttainResponseAttribute : Attribute
    {
    }
}
