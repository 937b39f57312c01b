/*
 * Defines a versioned license and its history class, with a navigation collection of
 * REFLicenseToFeature links. OnCreateHistory copies only the scalar values, Id included, so the
 * feature links are not part of a license snapshot. Those links have their own history class,
 * REFLicenseToFeatureHistory.
 */
using Attain.Storage.Contract;
using System.ComponentModel.DataAnnotations.Schema;

namespace Attain.Storage.Entities;
public class REFLicense : VersionableWithHistory<REFLicenseHistory>
{
	public override int Id { get; set; }
	public string InternalRef { get; set; }
	public string Title { get; set; }
	public bool Active { get; set; }
	public DateTime? EffectiveDate { get; set; }
	public virtual ICollection<REFLicenseToFeature> LicenseToFeature { get; set; }

	public override int GetRecordId()
	{
		return Id;
	}

	protected override void OnCreateHistory(REFLicenseHistory history)
	{
		history.Id = Id;
		history.InternalRef = InternalRef;
		history.Title = Title;
		history.Active = Active;
		history.EffectiveDate = EffectiveDate;
	}
}

public class REFLicenseHistory : History
{
	public int Id { get; set; }
	public string? InternalRef { get; set; }
	public string? Title { get; set; }
	public bool Active { get; set; }
	public DateTime? EffectiveDate { get; set; }

	public override void SetRecordId(int id) { Id = id; }
}
