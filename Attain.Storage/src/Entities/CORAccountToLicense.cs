/*
 * Join entity linking a CORAccount to a REFLicense. OnCreateLinkHistory records the license and
 * account ids in CORAccountToLicenseHistory.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Attain.Storage.Contract;

namespace Attain.Storage.Entities
{
    public class CORAccountToLicense : LinkWithHistory<CORAccountToLicenseHistory>
    {
        /// <summary>
        /// String-based ForeignKey names must stay equal to the navigation properties License and
        /// Account, because the compiler does not check them.
        /// </summary>
        [ForeignKey("License")]
        public int LicenseId { get; set; }

        [ForeignKey("Account")]
        public int AccountId { get; set; }

        public virtual REFLicense License { get; set; }
        public virtual CORAccount Account { get; set; }

        protected override void OnCreateLinkHistory(CORAccountToLicenseHistory history)
        {
            history.LicenseId = LicenseId;
            history.AccountId = AccountId;
        }
    }

    public class CORAccountToLicenseHistory : LinkHistory
    {
        public int LicenseId { get; set; }
        public int AccountId { get; set; }
    }
}
