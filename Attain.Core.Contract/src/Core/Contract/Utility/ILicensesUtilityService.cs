/*
 * Declares license and feature operations: reading the FeatureType list for an account id, a user
 * name or the current account, and reading and creating LicenseModel records. It also covers
 * toggling features and license enablement, assigning a license to an individual, and fetching
 * layout items. Several operations come as blocking and async pairs.
 */
namespace Attain.Core.Contract.Utility;

using Attain.Contract.Enums;
using Attain.Contract.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

public interface ILicensesUtilityService : IUtilityService, IServiceWithCache
{
    /* Current auth user */
    Task<IList<FeatureType>> GetFeaturesForAccountAsync(int accountId);
    IList<FeatureType> GetFeaturesForCurrentAccount();

    /* user */
    IList<FeatureType> GetFeaturesFor(string user);

    /* user */
    LicenseModel GetLicenseForCurrentAccount();

    LicenseModel GetLicenseFor(string user);

    /* Helper */
    IList<FeatureType> GetFeaturesForAccount(int accountId);

    /* Features for license */
    Task<LicenseModel> GetFeaturesForLicenseAsync(int licenseId);
    LicenseModel GetFeaturesForLicense(int licenseId);

    /* Toggle features */
    Task SetFeatureActiveAsync(int internalId, int licenseId, bool active);
    void SetFeatureActive(int internalId, int licenseId, bool active);

    /* Create license */
    Task<LicenseModel> CreateLicenseAsync(LicenseModel license);
    LicenseModel CreateLicense(LicenseModel license);

    /* Enable-disable license */
    Task SetLicenseEnabledAsync(int id, bool enabled);

    /// <summary>
    /// includeDisabled defaults to false, so disabled licenses are asked for only when a caller
    /// passes true.
    /// </summary>
    Task<ICollection<LicenseItemModel>> GetLicensesAsync(bool includeDisabled = false);

    /* assign license */
    Task<bool> AssignLicenseAsync(int indId, int licenseId);
    bool AssignLicense(int indId, int licenseId);

    /// <summary>
    /// accName defaults to null in both the blocking and the async layout-item calls.
    /// </summary>
    List<LayoutItemModel> GetLayoutItems(string accName = null);

    Task<List<LayoutItemModel>> GetLayoutItemsAsync(string accName = null);
}
