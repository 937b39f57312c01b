/*
 * Reads password policy values from the REFSetting set through GetSetting and turns them into an
 * expiry date, a minimum length, a complexity flag and a reuse check. The reuse check compares a
 * candidate password against stored history hashes, reporting rejection through an out message
 * rather than by throwing. Db and Log come from the UtilityService base.
 */
namespace Attain.Core.Utility
{
    using Attain.Core.Contract;
    using System;
    using System.Collections.Concurrent;
    using System.Linq;
    using System.Net.Http;
    using System.Net.Mail;
    using System.Net.NetworkInformation;
    using Attain.Contract;
    using Attain.Contract.Models;
    using Microsoft.EntityFrameworkCore;
    using Microsoft.Extensions.DependencyInjection;
    using Attain.Core.Contract.Utility;
    using Attain.Storage.Entities;
    using Attain.Contract.Misc;

    [ServiceExport(typeof(IAuthSettingsService), typeof(IUtilityService))]
    public class AuthSettingsService : UtilityService, IAuthSettingsService
    {
        public AuthSettingsService(CoreDependencies coreDependencies)
            : base(coreDependencies)
        {
        }

        /// <summary>
        /// Get next date password will expire if policy is set.  Null if not.
        /// </summary>
        /// <returns></returns>
        public DateTime? GetNextPasswordExpireDate()
        {
            // The reference time is UtcNow, so the returned date carries UTC kind.
            return GetNextPasswordExpireDate(DateTime.UtcNow);
        }

        /// <summary>
        /// Get next date password will expire if policy is set.  Null if not.
        /// </summary>
        /// <param name="since">Reference date</param>
        /// <returns></returns>
        public DateTime? GetNextPasswordExpireDate(DateTime since)
        {
            var days = Db.Set<REFSetting>().GetSetting<int?>(x => x.AccEnforcePasswordChangeDays);

            // Zero or negative day counts mean no expiry: days = 90 gives since plus 90 days,
            // while 0 or -5 gives null.
            return days.HasValue && days.Value > 0
                ? since.AddDays(days.Value)
                : null;
        }

        /// <summary>
        /// Minimum value for an account password
        /// </summary>
        /// <returns></returns>
        public int GetMinAccountPassword()
        {
            var value = Db.Set<REFSetting>().GetSetting<int?>(x => x.AccMinPasswordLength);
            // An unset length setting becomes 0.
            return value.HasValue ? value.Value : 0;
        }

        public bool EnforcePasswordComplexity()
        {
            return Db.Set<REFSetting>()
                .GetSetting<bool>(x => x.AccEnforcePasswordComplexity);
        }

        public bool ValidatePasswordReuse(int accId, string value, out string message)
        {
            message = String.Empty;

            var limit = Db.Set<REFSetting>()
                .GetSetting<int?>(x => x.AccEnforcePasswordReusePolicy);

            // A null or 0 limit skips the check and returns true; a negative limit still reaches
            // the history query.
            if (limit.HasValue && limit.Value != 0)
            {
                try
                {
                    // Only this account's history rows are searched, with the limit passed to
                    // GetPasswordHashes; Any stops at the first stored hash that ValidatePassword
                    // matches against the candidate.
                    var used = Db.Set<CORAccountHistory>()
                        .Where(x => x.Id == accId)
                        .GetPasswordHashes(accId, limit.Value)
                        .Any(h => PasswordHash.ValidatePassword(value, h.Password));

                    if (used)
                    {
                        message = "You have used this password before. Please provide a new password.";
                        return false;
                    }
                }
                catch (Exception e)
                {
                    // A failure in the query or the hash comparison is logged and treated as a
                    // rejection, so callers get false with a generic message instead of an
                    // exception.
                    this.Log.Error($"Error validating password reuse policy for account {accId}.", e);

                    message = "There is a technical issue validating your password.";
                    return false;
                }
            }

            return true;
        }
    }
}
