/*
 * Copies a filter favourite's fields one to one into FilterFavoriteModel, exposing InternalRef as
 * InternalId.
 */
using Attain.Contract.Models;
using Attain.Storage.Entities;

namespace Attain.Storage.Entities
{
  public static class REFFavoriteExtensions
  {
    public static FilterFavoriteModel ToFilterFavoriteModel(this REFFavorite fav)
    {
      return new FilterFavoriteModel
      {
        Id = fav.Id,
        InternalId = fav.InternalRef,
        Title = fav.Title,
        Category = fav.Category,
        Order = fav.Order,
        Active = fav.Active,
        Default = fav.Default
      };
    }
  }
}
