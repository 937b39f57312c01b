/*
 * Maps a license to two model shapes. ToItemModel queries the database for the license's feature
 * internal refs. ToModel works from the already loaded LicenseToFeature collection, converting
 * each feature.
 */
using Attain.Contract.Models;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.Linq;

namespace Attain.Storage.Entities
{
  public static class REFLicenseExtensions
  {
    public static LicenseItemModel ToItemModel(this REFLicense lic, AttainDbContext db)
    {
      // Runs a database query on each call, reading Feature.InternalRef through the navigation
      // property, so the refs come back raw.
      var featureIds = db.Set<REFLicenseToFeature>().Where(x => x.LicenseId == lic.Id).Select(x => x.Feature.InternalRef).ToList();

      return new LicenseItemModel
      {
        LicenseId = lic.Id,
        LicenseName = lic.Title,
        Active = lic.Active,
        FeatureIds = featureIds
      };
    }

    public static LicenseModel ToModel(this REFLicense lic)
    {
      // A missing collection or license yields an empty feature list, and so an empty FeatureIds
      // list.
      var features = (lic?.LicenseToFeature?.Where(x => x.LicenseId == lic.Id).Select(x => x.Feature?.ToItemModel()))?.ToList();
      if (features == null)
        features = new List<FeatureItemModel>();
      // Here FeatureIds are the converted enum values, so a ref with no enum member appears as
      // Unknown. ToItemModel instead returns the raw refs.
      var featureIds = features.Select(x => (int)x.FeatureType).ToList();
      return new LicenseModel
      {
        LicenseId = lic.Id,
        LicenseName = lic.Title,
        Active = lic.Active,
        Features = features,
        FeatureIds = featureIds
      };
    }
  }
}
