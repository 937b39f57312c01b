/*
 * Contract for switching saved filter favorites on or off and choosing a default, each call naming
 * a favorite by id within a FavoriteScope.
 */
using Attain.Contract.Enums;
using Attain.Core.Contract;
using System.Threading.Tasks;
namespace Attain.Core.Admin
{
    public interface IFilterFavoritesAdminService : IAdminService, IServiceWithCache
    {
        Task<bool> ToggleActiveAsync(int id, FavoriteScope scope);
        Task<bool> SetActiveAsync(int id, bool active, FavoriteScope scope);
        Task<int> SetDefaultAsync(int id, FavoriteScope scope);
    }
}
