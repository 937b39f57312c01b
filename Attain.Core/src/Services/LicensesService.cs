/*
 * Groups license and feature operations in a request-scoped service that forwards each call to
 * Utility.Licenses. The async methods await their Utility.Licenses call. SetFeatureActiveAsync and
 * SetLicenseEnabledAsync return no value, and GetFeaturesForCurrentAccount is the one synchronous
 * method, returning the feature list directly.
 */
using Attain.Contract.Enums;
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Configuration;
using Attain.Core.Contract.Services;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Attain.Core.Services;

[ServiceExport(typeof(ILicensesService), typeof(ICoreService), DependencyScope.RequestScoped), ServiceFilter]
public class LicensesService(CoreDependencies coreDependencies) : CoreService(coreDependencies), ILicensesService
{
    [LogBefore("get features information for license #{licenseId}")]
    public async Task<LicenseModel> GetFeaturesForLicenseAsync(int licenseId)
    {
        return await Utility.Licenses.GetFeaturesForLicenseAsync(licenseId);
    }

    /// <summary>
    /// The active flag, internalId and licenseId all go to Utility.Licenses unchecked; this method
    /// keeps no state of its own.
    /// </summary>
    [LogBefore("(de)activate feature internal id='{internalId}' for license '{licenseId}'.")]
    public async Task SetFeatureActiveAsync(int internalId, int licenseId, bool active)
    {
        await Utility.Licenses.SetFeatureActiveAsync(internalId, licenseId, active);
    }

    /// <summary>
    /// The log template uses license?.LicenseName, so a null license still yields a message; the
    /// null itself is then forwarded to Utility.Licenses.
    /// </summary>
    [LogBefore("create a new license '{license?.LicenseName}'")]
    public async Task<LicenseModel> CreateLicenseAsync(LicenseModel license)
    {
        return await Utility.Licenses.CreateLicenseAsync(license);
    }

    [LogBefore("get a list of features for current account")]
    public IList<FeatureType> GetFeaturesForCurrentAccount()
    {
        return Utility.Licenses.GetFeaturesForCurrentAccount();
    }

    [LogBefore("set license #{id} to enabled '{enabled}'")]
    public async Task SetLicenseEnabledAsync(int id, bool enabled)
    {
        await Utility.Licenses.SetLicenseEnabledAsync(id, enabled);
    }

    /// <summary>
    /// includeDisabled defaults to false, so omitting it forwards false to Utility.Licenses.
    /// </summary>
    [LogBefore("get a list of available licenses")]
    public async Task<ICollection<LicenseItemModel>> GetLicensesAsync(bool includeDisabled = false)
    {
        return await Utility.Licenses.GetLicensesAsync(includeDisabled);
    }
}
