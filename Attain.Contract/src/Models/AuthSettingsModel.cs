/*
 * Groups system settings into authentication, enforcement and MFA collections.
 */
using Attain.Contract.Enums;

namespace Attain.Contract.Models
{
    public class AuthSettingsModel
    {
        public ICollection<SystemSettingModel> AuthItems { get; set; }
        public ICollection<SystemSettingModel> EnforceItems { get; set; }
        public ICollection<SystemSettingModel> MfaItems { get; set; }

        /// <summary>
        /// Fills all three collections with empty lists, so a new instance needs no null checks
        /// before adding.
        /// </summary>
        public AuthSettingsModel()
        {
            AuthItems = new List<SystemSettingModel>();
            EnforceItems = new List<SystemSettingModel>();
            MfaItems = new List<SystemSettingModel>();
        }
    }

}
