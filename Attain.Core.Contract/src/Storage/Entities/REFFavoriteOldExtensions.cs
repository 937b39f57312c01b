/*
 * Copies a saved search favourite into its item model field by field, with InternalRef becoming
 * InternalId. Each view option has an Active and a Default flag: link, preview, nested, rgraph,
 * matrix, and matrix levels L1, L2, L3 and LX. Every pair is carried over unchanged.
 */
using Attain.Contract.Models;
using Attain.Storage.Entities;

namespace Attain.Storage.Entities
{
  public static class REFFavoriteOldExtensions
  {
    /// <summary>
    /// Nothing is derived or defaulted here. A flag added to the entity without a matching line
    /// keeps the model's default value.
    /// </summary>
    public static SearchFavoriteItemModel ToSearchFavoriteItemModel(this REFFavoriteOld fav)
    {
      return new SearchFavoriteItemModel
      {
        Id = fav.Id,
        InternalId = fav.InternalRef,
        Title = fav.Title,
        Label = fav.Label,
        Active = fav.Active,
        Default = fav.Default,
        LinkActive = fav.LinkActive,
        LinkDefault = fav.LinkDefault,
        PreviewActive = fav.PreviewActive,
        PreviewDefault = fav.PreviewDefault,
        NestedActive = fav.NestedActive,
        NestedDefault = fav.NestedDefault,
        RgraphActive = fav.RgraphActive,
        RgraphDefault = fav.RgraphDefault,
        MatrixActive = fav.MatrixActive,
        MatrixDefault = fav.MatrixDefault,
        MatrixL1Active = fav.MatrixL1Active,
        MatrixL1Default = fav.MatrixL1Default,
        MatrixL2Active = fav.MatrixL2Active,
        MatrixL2Default = fav.MatrixL2Default,
        MatrixL3Active = fav.MatrixL3Active,
        MatrixL3Default = fav.MatrixL3Default,
        MatrixLXActive = fav.MatrixLXActive,
        MatrixLXDefault = fav.MatrixLXDefault
      };
    }
  }
}
