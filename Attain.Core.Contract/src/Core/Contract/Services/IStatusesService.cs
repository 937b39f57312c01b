/*
 * Declares the cached status service, whose only member sets one named field by id and returns a
 * bool.
 */
namespace Attain.Core.Contract.Services;

public interface IStatusesService : ICoreService, IServiceWithCache
{
	Task<bool> SetFieldAsync(int id, string field, string value);
}
