/*
 * Maps a feature reference row to its item model, turning its InternalRef into a FeatureType.
 */
using Attain.Contract.Enums;
using Attain.Contract.Models;
using Attain.Storage.Entities;
using System;

namespace Attain.Storage.Entities
{
  public static class REFFeatureExtensions
  {
    public static FeatureItemModel ToItemModel(this REFFeature entity)
    {
      FeatureType fType = FeatureType.Unknown;
      // Enum.IsDefined guards the cast, so a ref with no matching enum member stays Unknown.
      if (Enum.IsDefined(typeof(FeatureType), entity.InternalRef))
      {
        fType = (FeatureType)entity.InternalRef;
      }

      return new FeatureItemModel
      {
        FeatureName = entity.Title,
        FeatureType = fType
      };
    }
  }
}
