/*
 * Declares one field update on a status by id, in async and blocking forms.
 */
namespace Attain.Core.Contract.Utility
{
    public interface IStatusesUtilityService : IUtilityService, IServiceWithCache
    {
        Task<bool> SetFieldAsync(int id, string field, string value);
        bool SetField(int id, string field, string value);
    }
}
