/*
 * Seeds the links between licenses and features once, from license and feature rows already stored
 * through the context. A list of feature numbers for each license InternalRef is turned into
 * REFLicenseToFeature pairs keyed by LicenseId and FeatureId. The license with InternalRef "1" is
 * linked to every feature.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;

using Attain.Storage;
using Attain.Storage.Contract;
using Attain.Storage.Entities;

namespace Attain.Storage.Seed
{
    /*
     * This seed class defines featuers (by id) by role (license) 
     */
    [Export(typeof(ISeedDataProvider))]
    [AttainDbSeederPriority(AttainDbSeeder.AttainDbSeederPriority.LicenseFeatures)]
    public class REFLicenseToFeatureSeedDataProvider : SeedDataProviderWithContextBase<REFLicenseToFeature, AttainDbContext>
    {
        public REFLicenseToFeatureSeedDataProvider() : base(x => new { LicenseId = x.LicenseId, FeatureId = x.FeatureId }) { }

        public override IList<SeedItem<REFLicenseToFeature>> GetEntities()
        {
            var result = new List<SeedItem<REFLicenseToFeature>>();

            // If any link row exists, the whole seed is skipped, so edits to the lists below do
            // not reach a database that already has links.
            if (db.Set<REFLicenseToFeature>().Any())
            {
                return result;
            }

            var links = new List<REFLicenseToFeature>();
            var licenses = db.Set<REFLicense>().ToList();
            var features = db.Set<REFFeature>().ToList();

            var addFeatures = new Action<string, List<int>>((lref, featureRefs) =>
            {
                var lic = licenses.FirstOrDefault(l => l.InternalRef == lref);
                if (lic == null) { return; }

                // Filtering the stored features keeps each feature at most once, so a repeated
                // number in a list adds no duplicate link, and numbers with no matching feature
                // are ignored.
                foreach (var f in features.Where(l => featureRefs.Contains(l.InternalRef)))
                {
                    links.Add(new REFLicenseToFeature
                    {
                        LicenseId = lic.Id,
                        FeatureId = f.Id
                    });
                }
            });

            var admin = licenses.FirstOrDefault(l => l.InternalRef == "1");
            // With no license "1" stored, no blanket links are made. For example, with 40 features
            // stored, license "1" alone yields 40 links.
            if (admin != null)
            {
                foreach (var f in features)
                {
                    links.Add(new REFLicenseToFeature
                    {
                        LicenseId = admin.Id,
                        FeatureId = f.Id
                    });
                }
            }

            addFeatures("20", new List<int>() { 12, 13, 17, 16, 15, 10, 11, 26, 27, 14, 22, 23, 24, 4, 29, 44, 53 });
            // For example, this call finds license "30" and, if a feature with InternalRef 29
            // exists, adds exactly one link.
            addFeatures("30", new List<int>() { 29 });
            addFeatures("40", new List<int>() { 29 });
            addFeatures("50", new List<int>() { 2, 12, 13, 25, 17, 16, 15, 10, 11, 22, 24, 26, 27, 14, 18, 23, 4, 7, 29, 37, 44, 45, 53 });
            addFeatures("60", new List<int>() { 2, 12, 13, 25, 17, 16, 15, 10, 11, 22, 24, 26, 27, 14, 23, 4, 6, 7, 29, 28, 37, 44, 45, 53 });
            addFeatures("100", new List<int>() { 32 });
            addFeatures("110", new List<int>() { 33, 31, 1, 2 });
            addFeatures("120", new List<int>() { 30 });
            addFeatures("130", new List<int>() { 20, 21, 40, 46, 50, 51, 63, 65 });
            addFeatures("140", new List<int>() { 61 });
            addFeatures("150", new List<int>() { 62 });

            links.ForEach(l => result.New(l));

            return result;
        }
    }
}
