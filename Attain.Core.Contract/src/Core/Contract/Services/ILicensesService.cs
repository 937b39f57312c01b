/*
 * Declares license management: read a license's features, toggle a feature, create, enable and
 * list licenses, and synchronously read the feature types of the current account.
 */
using Attain.Contract.Enums;
using Attain.Contract.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Attain.Core.Contract.Services
{
    public interface ILicensesService : ICoreService, IServiceWithCache
    {     
        Task<LicenseModel> GetFeaturesForLicenseAsync(int licenseId);
        /// <summary>
        /// Takes a feature's internal id together with the license id.
        /// </summary>
        Task SetFeatureActiveAsync(int internalId, int licenseId, bool active);

        Task<LicenseModel> CreateLicenseAsync(LicenseModel license);

        IList<FeatureType> GetFeaturesForCurrentAccount();

        Task SetLicenseEnabledAsync(int id, bool enabled);

        /// <summary>
        /// includeDisabled defaults to false.
        /// </summary>
        Task<ICollection<LicenseItemModel>> GetLicensesAsync(bool includeDisabled = false);
    }
}
