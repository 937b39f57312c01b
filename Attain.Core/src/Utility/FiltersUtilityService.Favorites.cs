/*
 * The filter favorites (REFFavorite rows) of the achievement and individual lists, in their order.
 * Each comes with its scopes (the Active/Default flag pair of every view); for a given scope its
 * Active and Default are that view's flags, otherwise the list's own.
 */
using Attain.Contract.Enums;
using Attain.Contract.Models;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;

namespace Attain.Core.Utility
{
    public partial class FiltersUtilityService
    {
        public ICollection<FilterFavoriteModel> GetFavoritesAch(FavoriteScope? scope = null)
            => GetFavorites("Achievements", scope);

        public ICollection<FilterFavoriteModel> GetFavoritesInd(FavoriteScope? scope = null)
            => GetFavorites("Individuals", scope);

        private ICollection<FilterFavoriteModel> GetFavorites(string category, FavoriteScope? scope)
        {
            var favorites = Db.Set<REFFavorite>().AsNoTracking()
                .Where(x => x.Category == category)
                .OrderBy(x => x.Order)
                .ToList();

            return favorites.Select(fav =>
            {
                var model = new FilterFavoriteModel().WithEntity(fav, withScopes: true);
                var inScope = scope == null ? null : model.Scopes.FirstOrDefault(s => s.Scope == scope);
                if (inScope != null)
                {
                    model.Active = inScope.Active;
                    model.Default = inScope.Default;
                }
                return model;
            }).ToList();
        }
    }
}
