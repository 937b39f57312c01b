/*
 * Joins one account, one license and one feature through three integer foreign keys. The history
 * override copies all three keys into a separate history row, so each snapshot records which
 * account, license and feature the link tied together.
 */
using Attain.Storage.Contract;
using System.ComponentModel.DataAnnotations.Schema;

namespace Attain.Storage.Entities {

	public class CORAccountToLicenseToFeature : LinkWithHistory<CORAccountToLicenseToFeatureHistory> {
		/// <summary>
		/// ForeignKey names the navigation property below that this integer backs, so LicenseId and
		/// License describe one relationship rather than two.
		/// </summary>
		[ForeignKey("License")]
		public int LicenseId { get; set; }
		[ForeignKey("Feature")]
		public int FeatureId { get; set; }
		[ForeignKey("Account")]
		public int AccountId { get; set; }
		//Defining-navigation-property
		public virtual REFLicense License { get; set; }
		public virtual REFFeature Feature { get; set; }
		public virtual CORAccount Account { get; set; }

		//history
		protected override void OnCreateLinkHistory(CORAccountToLicenseToFeatureHistory history) {
			history.LicenseId = LicenseId;
			history.FeatureId = FeatureId;
			history.AccountId = AccountId;		}
	}
	//DATABASE HISTORY TABLE
	public class CORAccountToLicenseToFeatureHistory : LinkHistory {
		public int LicenseId { get; set; }
		public int FeatureId { get; set; }
		public int AccountId { get; set; }
	}
}
