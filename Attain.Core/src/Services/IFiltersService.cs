/*
 * Declares filter lookups: options per category and layout reference, saved favorites, range
 * points, secondary active options, and a FilterModel built from a favorite id or custom value.
 * Most lookups come as an async and a synchronous pair with matching parameters, so both must be
 * kept in step.
 */
using Attain.Contract.Enums;
using Attain.Contract.Models;
using Attain.Core.Contract;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Attain.Core.Services
{
    public interface IFiltersService : ICoreService, IServiceWithCache
    {
        Task<FilterOptionsModel> GetFilterOptionsAsync(string category, string layoutRef);
        FilterOptionsModel GetFilterOptions(string category, string layoutRef);
        /// <summary>
        /// Favorites default to user scope and leave out inactive entries unless includeInactive is
        /// true.
        /// </summary>
        Task<ICollection<FilterFavoriteModel>> GetFavoritesAsync(string subject, FavoriteScope scope = FavoriteScope.User, bool includeInactive = false);
        ICollection<FilterFavoriteModel> GetFavorites(string subject, FavoriteScope scope = FavoriteScope.User, bool includeInactive = false);
        ICollection<FilterRangePointModel> GetRangePoints();
        Task<FilterSecondaryActiveOptionsModel> GetSecondaryFiltersActiveOptionsAsync(string subject, FilterModel filter);
        FilterSecondaryActiveOptionsModel GetSecondaryFiltersActiveOptions(string subject, FilterModel filter);
        Task<FilterModel> GetFilterForFavoriteOrOptionsAsync(int fav, string custom, string layoutRef, string category);
        FilterModel GetFilterForFavoriteOrOptions(int fav, string custom, string layoutRef, string category);
    }
}
