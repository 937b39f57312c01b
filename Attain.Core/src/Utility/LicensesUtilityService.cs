/*
 * Works out which features an account may use from the licenses and feature links stored in the
 * database, and manages licenses, their feature links and which license an account holds. Lookups
 * by login, by account id or for the current account all end in GetFeaturesForAccountInternal,
 * which merges the features of the account's licenses with features granted to the account
 * directly. Each write (enabling a license, linking a feature, assigning a license) saves first
 * and then purges the "features-for-account" and "layouts-for-account" cache keys, so that cached
 * lists such as the one GetFeaturesForCurrentAccount stores are rebuilt. GetLayoutItems turns the
 * resolved features into navigation entries. Most async methods wrap the matching synchronous
 * method with Task.FromResult.
 */
using Attain.Contract.Enums;
using Attain.Contract.Exceptions;
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Utility;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace Attain.Core.Utility
{
    /// <summary>
    /// Registered under both ILicensesUtilityService and IUtilityService. Db, Cache, AccountContext
    /// and Log are used here but not declared in this class.
    /// </summary>
    [ServiceExport(typeof(ILicensesUtilityService), typeof(IUtilityService))]
    public class LicensesUtilityService : UtilityService, ILicensesUtilityService
    {
        public LicensesUtilityService(CoreDependencies coreDependencies) : base(coreDependencies) { }

        [LogBefore("get license information for account #{accountId}")]
        public async Task<IList<FeatureType>> GetFeaturesForAccountAsync(int accountId)
        {
            // Task.FromResult means the database work runs synchronously on the caller's thread
            // before the task is returned.
            return await Task.FromResult(GetFeaturesForAccount(accountId));
        }

        [LogBefore("get features for current account")]
        public IList<FeatureType> GetFeaturesForCurrentAccount()
        {
            // The result is cached under the account id with the key "features-for-account". Every
            // write method in this class purges that key. A null from the cache falls back to an
            // empty list.
            var accContext = AccountContext.Current;
            var licenseName = accContext.LicenseAccName;

            return Cache.Get<IList<FeatureType>>(
                    accContext.Id, 
                    "features-for-account",
                    () => GetFeaturesFor(licenseName))
                        ?? new List<FeatureType>();
        }

        [LogBefore("get features for user '{user}'")]
        public IList<FeatureType> GetFeaturesFor(string user)
        {
            // The features come from GetLicenseForCurrentAccount. The user argument is not passed
            // to the lookup.
            var features = new List<FeatureType>();

            var license = GetLicenseForCurrentAccount();
            // The null-conditional check treats a missing license, a null feature list and an
            // empty one alike. In each case the result is the empty list.
            if (license?.Features?.Count > 0)
            {
                features = license.Features
                    .Select(f => f.FeatureType)
                    .ToList();
            }

            return features;
        }

        [LogBefore("get license for current account")]
        public LicenseModel GetLicenseForCurrentAccount()
        {
            var user = AccountContext.Current.LicenseAccName;
            return GetLicenseFor(user);
        }

        [LogBefore("get license for user '{user}'")]
        public LicenseModel GetLicenseFor(string user)
        {
            // The login match ignores case by lowering both sides. SingleOrDefault throws if more
            // than one account matches.
            var acc = Db.Set<CORAccount>()
                .SingleOrDefault(a => a.Login.ToLower() == user.ToLower());

            // The login is passed as the "requested" text, so a missing account is reported by its
            // login.
            return GetFeaturesForAccountInternal(acc, user);
        }

        [LogBefore("get license information for account #{accountId}")]
        public IList<FeatureType> GetFeaturesForAccount(int accountId)
        {
            // Callers get null, not an empty list, when the resolved license has no features.
            IList<FeatureType> features = null;

            var acc = Db.Set<CORAccount>().SingleOrDefault(a => a.Id == accountId);

            var model = GetFeaturesForAccountInternal(acc, accountId.ToString());
            if (model.Features?.Count > 0)
            {
                features = model.Features
                    .Select(f => f.FeatureType)
                    .ToList();
            }

            return features;
        }

        private LicenseModel GetFeaturesForAccountInternal(CORAccount acc, string requested)
        {
            // A missing account maps to -1 and then throws AttainUserNotFoundException. Callers
            // never receive a model for an unknown account.
            var accId = acc?.Id ?? -1;
            if (accId == -1)
            {
                throw new AttainUserNotFoundException($"Account '{requested}' not found during feature access attempt.");
            }

            // An account with RoleId 1 and no individual gets every feature row, ordered by Order,
            // as a synthetic "Administrator" license with id 1. Its license and direct-feature
            // tables are not read.
            if (acc?.RoleId == 1 && acc.IndId == null)
            {
                var feats = Db.Set<REFFeature>()
                    .OrderBy(f => f.Order)
                    .ToList()
                    .Select(f => new FeatureItemModel 
                    { 
                        FeatureType = (FeatureType)f.InternalRef,
                        FeatureName = f.Title,
                        Active = true
                    })
                    .ToList();

                return new LicenseModel
                {
                    LicenseId = 1,
                    LicenseName = "Administrator",
                    Features = feats
                };
            }

            var licenses = Db.Set<CORAccountToLicense>()
                .Include(l => l.License)
                .Where(l => l.AccountId == accId)
                .ToList();

            List<FeatureItemModel> coll;
            int licId;
            string licVerb;

            // With license rows, the reported id is the first row's LicenseId and the name joins
            // all titles. For example, licenses titled "Basic" and "Reports" give "Basic,
            // Reports". Features are collected from every assigned license.
            if (licenses.Count > 0)
            {
                var licIds = licenses.Select(l => l.LicenseId).ToList();
                licId = licenses.First().LicenseId;
                licVerb = string.Join(", ", licenses.Select(l => l.License.Title));

                coll = Db.Set<REFLicenseToFeature>()
                    .Include(l => l.Feature)
                    .Where(l => licIds.Contains(l.LicenseId))
                    .ToList()
                    .Select(l => new FeatureItemModel
                    {
                        FeatureType = (FeatureType)l.Feature.InternalRef,
                        FeatureName = l.Feature.Title,
                        Active = true
                    })
                    .ToList();
            }
            else
            {
                // With no assigned license, the license whose InternalRef is "20" is the fallback,
                // reported as "Default Group". If that row is missing, the id falls back to 1 and
                // the feature list is empty.
                var license = Db.Set<REFLicense>()
                    .Include(l => l.LicenseToFeature)
                    .ThenInclude(ltf => ltf.Feature)
                    .FirstOrDefault(l => l.InternalRef == "20");

                licId = license?.Id ?? 1;
                licVerb = "Default Group";
                coll = license?.LicenseToFeature
                    .Select(l => new FeatureItemModel
                    { 
                        FeatureType = (FeatureType)l.Feature.InternalRef,
                        FeatureName = l.Feature.Title,
                        Active = true
                    })
                    .ToList() ?? new List<FeatureItemModel>();
            }

            // Features granted to the account directly are added on top of its license features.
            var directFeatures = Db.Set<CORAccountToLicenseToFeature>()
                .Include(l => l.Feature)
                .Where(l => l.AccountId == accId)
                .ToList()
                .Select(l => new FeatureItemModel
                {
                    FeatureType = (FeatureType)l.Feature.InternalRef,
                    FeatureName = l.Feature.Title,
                    Active = true
                })
                .ToList();

            var result = new LicenseModel
            {
                LicenseId = licId,
                LicenseName = licVerb,
                Features = coll
                    .Concat(directFeatures)
                    .DistinctBy(f => f.FeatureType)
                    .ToList()
            };

            return result;
        }

        [LogBefore("get features information for license #{licenseId}")]
        public async Task<LicenseModel> GetFeaturesForLicenseAsync(int licenseId)
        {
            return await Task.FromResult(GetFeaturesForLicense(licenseId));
        }


        [LogBefore("get features information for license #{licenseId}")]
        public LicenseModel GetFeaturesForLicense(int licenseId)
        {
            // LicenseToFeature and Feature are loaded eagerly, presumably for ToModel. The Active
            // flags are computed from the separate query below.
            var license = Db.Set<REFLicense>()
                .Include(r => r.LicenseToFeature)
                .ThenInclude(ltf => ltf.Feature)
                .FirstOrDefault(l => l.Id == licenseId);

            if (license == null)
            {
                throw new AttainException($"License #{licenseId} not found.");
            }

            var model = license.ToModel();

            // One entry is built for every FeatureType except Unknown, named by the enum member
            // and inactive by default. The caller therefore sees the full catalogue with on/off
            // flags.
            var features = Enum.GetValues<FeatureType>()
                                .Where(ft => ft != FeatureType.Unknown)
                                .Select(ft => new FeatureItemModel
                                {
                                    FeatureType = ft,
                                    FeatureName = ft.ToString(),
                                    Active = false
                                 })
                                .ToList();

            // These are the InternalRef values of the features linked to this license. They are
            // compared with the enum values below.
            var activeFeatures = Db.Set<REFLicenseToFeature>()
                .Where(l => l.LicenseId == licenseId)
                .Select(l => l.Feature.InternalRef)
                .ToList();

            // A feature is active when its enum value equals a linked InternalRef. For example,
            // links with InternalRef 3 and 7 switch on exactly the enum members valued 3 and 7. A
            // linked InternalRef that has no enum member does not show up at all.
            foreach (var f in features)
            {
                var featVal = (int)f.FeatureType;
                f.Active = activeFeatures.Contains(featVal);
            }

            model.Features = features;

            return model;
        }

        [LogBefore("set license #{id} to enabled '{enabled}'")]
        public async Task SetLicenseEnabledAsync(int id, bool enabled)
        {
            var license = await Db.Set<REFLicense>().FirstOrDefaultAsync(x => x.Id == id);
            if (license == null)
            {
                throw new InvalidOperationException($"License #{id} not found");
            }

            // Only the Active flag changes. The cache is purged after the save, so a failed save
            // leaves the cache untouched.
            license.Active = enabled;
            Db.Set<REFLicense>().Update(license);
            
            await Db.SaveChangesAsync();

            try // mostly due to testing.
            {
                Cache.Purge("features-for-account");
                Cache.Purge("layouts-for-account");
            }
            catch { }
        }

        [LogBefore("get a list of available licenses")]
        public async Task<ICollection<LicenseItemModel>> GetLicensesAsync(bool includeDisabled = false)
        {
            // When includeDisabled is true the filter passes every license. Otherwise only Active
            // ones are returned. ToItemModel receives Db, so each item may query further.
            var all = await Db.Set<REFLicense>().Where(l => includeDisabled || l.Active).ToListAsync();
            return all.Select(l => l.ToItemModel(Db)).ToList();
        }

        [LogBefore("(de)activate feature internal id='{internalId}' for license '{licenseId}'.")]
        public async Task SetFeatureActiveAsync(int internalId, int licenseId, bool active)
        {
            // Unlike the other wrappers, this one runs the work on a thread-pool thread via
            // Task.Run.
            await Task.Run(() => SetFeatureActive(internalId, licenseId, active));
        }

        [LogBefore("(de)activate feature internal id='{internalId}' for license '{licenseId}'.")]
        public void SetFeatureActive(int internalId, int licenseId, bool active)
        {
            // The SiteAdministrationEnabled check runs before any validation or change.
            AccountContext.Service.ValidateFeature((int)FeatureType.SiteAdministrationEnabled);

            if (internalId == (int)FeatureType.Unknown)
            {
                throw new AttainException($"Feature internal id '{internalId}' is not a valid, assignable feature.");
            }

            // The link is found by the feature's InternalRef, not its row id. This matches the ids
            // used by GetFeaturesForLicense.
            var item = Db.Set<REFLicenseToFeature>()
                .Include(l => l.Feature)
                .FirstOrDefault(l => l.LicenseId == licenseId && l.Feature.InternalRef == internalId);

            // The call is idempotent. Deactivating removes an existing link, activating adds a
            // missing one, and the other two combinations change nothing. The cache is purged in
            // every case.
            if (item != null && !active)
            {
                Db.Set<REFLicenseToFeature>().Remove(item);
                Db.SaveChanges();
            }
            if (item == null && active)
            {
                var feat = Db.Set<REFFeature>().FirstOrDefault(f => f.InternalRef == internalId);
                var featureId = feat?.Id ?? 0;
                Db.Set<REFLicenseToFeature>().Add(new REFLicenseToFeature { LicenseId = licenseId, FeatureId = featureId });
                Db.SaveChanges();
            }

            try // mostly due to testing.
            {
                Cache.Purge("features-for-account");
                Cache.Purge("layouts-for-account");
            }
            catch { }
        }

        [LogBefore("create a new license '{license?.LicenseName}'")]
        public async Task<LicenseModel> CreateLicenseAsync(LicenseModel license)
        {
            return await Task.FromResult(CreateLicense(license));
        }

        [LogBefore("create a new license '{license?.LicenseName}'")]
        public LicenseModel CreateLicense(LicenseModel license)
        {
            // The name must hold non-whitespace text. This also guarantees that
            // GenerateInternalRefFromName gets at least one word.
            if (string.IsNullOrWhiteSpace(license.LicenseName))
            {
                throw new AttainException("Invalid license name");
            }

            // New licenses start inactive with an effective date in UTC, so they are not listed by
            // GetLicensesAsync until enabled.
            var existing = Db.Set<REFLicense>().Add(new REFLicense
            {
                Active = false,
                InternalRef = GenerateInternalRefFromName(license.LicenseName),
                EffectiveDate = DateTime.UtcNow,
                Title = license.LicenseName
            }).Entity;

            Db.SaveChanges();
            return existing.ToModel();
        }

        private string GenerateInternalRefFromName(string licenseName)
        {
            // Every existing InternalRef is loaded once, and each candidate below is checked
            // against that list.
            var existing = Db.Set<REFLicense>().Select(l => l.InternalRef).ToList();

            // three chars
            var test = licenseName.ToLowerInvariant();
            // The first candidate is the first three lowercased characters, for example "Premium
            // Plan" gives "pre". A name shorter than three characters is used whole, so "Go" gives
            // "go".
            var three = test.Length >= 3 ? test.Substring(0, 3) : test;

            if (!existing.Contains(three))
            {
                return three;
            }

            // Acronym
            var words = test.Split(' ', StringSplitOptions.RemoveEmptyEntries);

            // The second candidate uses word initials, cut to three. For example "premium plan"
            // gives "pp" and "a b c d" gives "abc".
            var acro = words.Length > 0
                ? string.Join(string.Empty, words.Select(w => w[0]).ToArray())
                : three;

            acro = acro.Length >= 3 ? acro.Substring(0, 3) : acro;
            
            if (!existing.Contains(acro))
            {
                return acro;
            }

            // Random... try 5 times
            var quality = 5;
            // The seed is only the current millisecond (0–999).
            var rnd = new Random(DateTime.UtcNow.Millisecond);

            // Up to five random three-letter codes are tried. Next(23) gives offsets 0–22, so the
            // letters range from 'a' to 'w'. If all five collide, an AttainException is thrown.
            do
            {
                quality--;
                var letters = $"{((char)('a' + rnd.Next(23)))}{((char)('a' + rnd.Next(23)))}{((char)('a' + rnd.Next(23)))}";

                if (!existing.Contains(letters))
                {
                    return letters;
                }

            } while (quality > 0);
            

            throw new AttainException($"Unable to generate Internal Ref for license '{licenseName}'.");
        }

        public async Task<bool> AssignLicenseAsync(int indId, int licenseId)
        {
            return await Task.FromResult(AssignLicense(indId, licenseId));
        }

        public bool AssignLicense(int indId, int licenseId)
        {
            // The SiteAdministrationEnabled check runs before anything else, including the log
            // entry and the timer.
            AccountContext.Service.ValidateFeature((int)FeatureType.SiteAdministrationEnabled);

            Log.Info($"Requested assigment of a license ID='{licenseId}' to individual ID='{indId}'.");

            var stopwatch = new Stopwatch();
            stopwatch.Start();
            
            // The account is found by its individual id rather than by its account id.
            var accountId = Db.Set<CORAccount>().FirstOrDefault(a => a.IndId == indId)?.Id ?? 0;

            // Only the first license row of the account is read. If none exists, a row is added.
            // Otherwise that row is repointed to the new license, replacing the old one. Any
            // further rows for the account stay as they are.
            var license = Db.Set<CORAccountToLicense>()
                .Include(l => l.License)
                .FirstOrDefault(l => l.AccountId == accountId);

            if (license == null)
            {
                license = Db.Set<CORAccountToLicense>().Add(new CORAccountToLicense
                {
                    AccountId = accountId,
                    LicenseId = licenseId
                }).Entity;
            }
            else
            {
                license.LicenseId = licenseId;
                Db.Set<CORAccountToLicense>().Update(license);
            }

            Db.SaveChanges();

            try // mostly due to testing.
            {
                Cache.Purge("features-for-account");
                Cache.Purge("layouts-for-account");
            }
            catch { }
            

            // Reaching this point always yields true. Failures surface as exceptions rather than a
            // false result.
            var retVal = true;

            stopwatch.Stop();
            // The elapsed time covers the lookup, the save and the cache purge.
            Log.TraceApi("LicensesUtilityService", "AssignLicense", stopwatch.Elapsed);

            return retVal;
        }

        [LogBefore("get layout items for account '{accName}'")]
        public List<LayoutItemModel> GetLayoutItems(string accName = null)
        {
            var accCtx = AccountContext.Current;

            // An explicit name takes precedence over the current context's LicenseAccName. With
            // neither, the result is an empty list.
            var lname = accName ?? accCtx?.LicenseAccName;

            if (string.IsNullOrEmpty(lname))
            {
                return new List<LayoutItemModel>();
            }

            // GetLicenseFor throws AttainUserNotFoundException for an unknown login, so this line
            // runs before the account query below.
            var license = GetLicenseFor(lname);

            var ret = new List<LayoutItemModel>();

            // The account is queried again with the individual and its status loaded for the
            // open-status check.
            var acc = Db.Set<CORAccount>()
                .Include(a => a.Ind)
                .ThenInclude(i => i.Status)
                .SingleOrDefault(a => a.Login.ToLower() == lname.ToLower());

            if (acc != null)
            {
                // Entries are produced only for RoleId 1 or for accounts whose individual has an
                // open status. Any other account gets an empty list even with licensed layout
                // features.
                if (acc.RoleId == 1 || (acc.IndId != null && acc.Ind.Status.Open))
                {
                    // Entries follow a fixed order: Home, List, Preview, Network, Nested,
                    // Graphical, X-Matrix, Search. Each is added when its feature is present.
                    // Title and InternalName can differ, for example "Graphical" maps to "Rgraph".
                    if (license.Features.FirstOrDefault(x => x.FeatureType == FeatureType.LayoutHome) != null)
                    {
                        ret.Add(new LayoutItemModel { Title = "Home", InternalName = "Home", WebControllerUrl = "/Home/Home" });
                    }

                    if (license.Features.FirstOrDefault(x => x.FeatureType == FeatureType.LayoutList) != null)
                    {
                        ret.Add(new LayoutItemModel { Title = "List", InternalName = "List", WebControllerUrl = "/Home/List" });
                    }

                    if (license.Features.FirstOrDefault(x => x.FeatureType == FeatureType.LayoutItem) != null)
                    {
                        ret.Add(new LayoutItemModel { Title = "Preview", InternalName = "Preview", WebControllerUrl = "/Home/Item" });
                    }

                    if (license.Features.FirstOrDefault(x => x.FeatureType == FeatureType.LayoutNetwork) != null)
                    {
                        ret.Add(new LayoutItemModel { Title = "Network", InternalName = "Network", WebControllerUrl = "/Home/Network" });
                    }

                    if (license.Features.FirstOrDefault(x => x.FeatureType == FeatureType.LayoutNested) != null)
                    {
                        ret.Add(new LayoutItemModel { Title = "Nested", InternalName = "Nested", WebControllerUrl = "/Home/Nested" });
                    }

                    if (license.Features.FirstOrDefault(x => x.FeatureType == FeatureType.LayoutGraphical) != null)
                    {
                        ret.Add(new LayoutItemModel { Title = "Graphical", InternalName = "Rgraph", WebControllerUrl = "/Home/Rgraph" });
                    }

                    if (license.Features.FirstOrDefault(x => x.FeatureType == FeatureType.LayoutXMatrix) != null)
                    {
                        ret.Add(new LayoutItemModel { Title = "X-Matrix", InternalName = "Matrix", WebControllerUrl = "/Home/Matrix" });
                    }

                    // Search is controlled by SearchEngineEnabled, not by a layout feature.
                    if (license.Features.FirstOrDefault(x => x.FeatureType == FeatureType.SearchEngineEnabled) != null)
                    {
                        ret.Add(new LayoutItemModel { Title = "Search", InternalName = "Search", WebControllerUrl = "/Home/Search" });
                    }
                }
            }

            return ret;
        }

        [LogBefore("get layout items for account '{accName}' asynchronously")]
        public async Task<List<LayoutItemModel>> GetLayoutItemsAsync(string accName = null)
        {
            // The wrapper runs synchronously like the others, so the same exceptions surface when
            // it is awaited.
            return await Task.FromResult(GetLayoutItems(accName));
        }
    }
}
