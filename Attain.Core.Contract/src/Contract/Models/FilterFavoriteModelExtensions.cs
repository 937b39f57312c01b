/*
 * Copies a stored REFFavorite onto a FilterFavoriteModel and returns the same model for chaining.
 * When withScopes is true, it also turns the entity's separate Active/Default flag pairs for each
 * view into a list of scope models, one per FavoriteScope value shown.
 */
using Attain.Contract.Enums;
using Attain.Storage.Entities;
using System;

namespace Attain.Contract.Models
{
    public static class FilterFavoriteModelExtensions
    {
        public static FilterFavoriteModel WithEntity(this FilterFavoriteModel source, REFFavorite fav, bool withScopes = false)
        {
            // Both arguments are required and are checked before any field is written, so a null
            // leaves source untouched.
            ArgumentNullException.ThrowIfNull(source, nameof(source));
            ArgumentNullException.ThrowIfNull(fav, nameof(fav));

            source.Id = fav.Id;
            source.InternalId = fav.InternalRef;
            source.Order = fav.Order;
            source.Title = fav.Title;
            source.Category = fav.Category;
            source.Active = fav.Active;
            // The top-level Active and Default are the grid flags; they appear again below as the
            // Grid scope entry (FavoriteScope.Undefined, the scope of no particular view).
            source.Default = fav.Default;

            // When withScopes is false, Scopes is not touched and keeps whatever it held before.
            if (withScopes)
            {
                // Replaces any existing Scopes with ten entries in this fixed order. For example,
                // PreviewActive true and PreviewDefault false give a Preview entry with Active
                // true and Default false.
                source.Scopes = new System.Collections.Generic.List<FilterFavoriteScopeModel>()
                {
                    new FilterFavoriteScopeModel() { Scope = FavoriteScope.Undefined, Active = fav.Active, Default = fav.Default },
                    new FilterFavoriteScopeModel() { Scope = FavoriteScope.Preview, Active = fav.PreviewActive, Default = fav.PreviewDefault },
                    new FilterFavoriteScopeModel() { Scope = FavoriteScope.Nested, Active = fav.NestedActive, Default = fav.NestedDefault },
                    new FilterFavoriteScopeModel() { Scope = FavoriteScope.Rgraph, Active = fav.RgraphActive, Default = fav.RgraphDefault },
                    new FilterFavoriteScopeModel() { Scope = FavoriteScope.Matrix, Active = fav.MatrixActive, Default = fav.MatrixDefault },
                    new FilterFavoriteScopeModel() { Scope = FavoriteScope.MatrixL1, Active = fav.MatrixL1Active, Default = fav.MatrixL1Default },
                    new FilterFavoriteScopeModel() { Scope = FavoriteScope.MatrixL2, Active = fav.MatrixL2Active, Default = fav.MatrixL2Default },
                    new FilterFavoriteScopeModel() { Scope = FavoriteScope.MatrixL3, Active = fav.MatrixL3Active, Default = fav.MatrixL3Default },
                    new FilterFavoriteScopeModel() { Scope = FavoriteScope.MatrixLX, Active = fav.MatrixLXActive, Default = fav.MatrixLXDefault },
                    new FilterFavoriteScopeModel() { Scope = FavoriteScope.Link, Active = fav.LinkActive, Default = fav.LinkDefault },
                };
            }

            return source;
        }
    }
}
