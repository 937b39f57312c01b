/*
 * Holds the signed-in account, which may act through a linked NonProxyAccount; computed properties
 * derive identity, admin status and licence name from the stored fields each time they are read.
 */
using System;

namespace Attain.Contract.Models
{
    public class AccountContextModel
    {
        public int Id { get; set; }

        public Guid UniqueId { get; set; }

        public string Name { get; set; }

        public string Title { get; set; }

        public string ShortTitle { get; set; }

        /// <summary>
        /// Uses the account Id when it is positive, otherwise IndividualId, but only with a
        /// NonProxyAccount; e.g. Id 0, IndividualId 7 and linked Id 3 give "ind-7|nonproxy-3", and
        /// anything else throws.
        /// </summary>
        public string IdentityName =>
            Id > 0 ? NonProxyAccount is not null
                ? $"acc-{Id}|nonproxy-{NonProxyAccount.Id}"
                : $"acc-{Id}"
            : IndividualId > 0 && NonProxyAccount is not null ?
                $"ind-{IndividualId}|nonproxy-{NonProxyAccount.Id}"
            : throw new Exception("Invalid Identity Name");

        public int RoleId { get; set; }

        public bool IsAdmin => RoleId == (int)Enums.Role.Administrator;

        /// <summary>
        /// A proxy with no Id of its own takes its licence name from the linked account.
        /// </summary>
        public string LicenseAccName => IsProxy && Id == 0 ? NonProxyAccount?.Name : Name;

        public bool UsingNonProxyLicense => Name is null && NonProxyAccount is not null;

        public bool IsProxy => NonProxyAccount != null;

        public AccountContextModel NonProxyAccount { get; set; }

        public int IndividualId { get; set; }

        public bool IndividualActive { get; set; }

        public string IndividualFirstName { get; set; }

        public string ThemeLink { get; set; }

        public string Role { get; set; } = "None";
    }
}
