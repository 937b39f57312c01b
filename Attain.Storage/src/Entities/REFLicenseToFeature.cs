/*
 * Joins a license to a feature, and each ForeignKey attribute names the navigation property its
 * integer key belongs to. OnCreateLinkHistory copies both keys into REFLicenseToFeatureHistory,
 * which inherits everything else from LinkHistory.
 */
using Attain.Storage.Contract;
using System.ComponentModel.DataAnnotations.Schema;

namespace Attain.Storage.Entities;

public class REFLicenseToFeature : LinkWithHistory<REFLicenseToFeatureHistory>
{
    [ForeignKey("License")]
	public int LicenseId { get; set; }

    [ForeignKey("Feature")]
    public int FeatureId { get; set; }

    public virtual REFLicense License { get; set; }

    public virtual REFFeature Feature { get; set; }

    protected override void OnCreateLinkHistory(REFLicenseToFeatureHistory history)
    {
        history.LicenseId = LicenseId;
        history.FeatureId = FeatureId;
    }
}

public class REFLicenseToFeatureHistory : LinkHistory
{
	public int LicenseId { get; set; }

	public int FeatureId { get; set; }
}
