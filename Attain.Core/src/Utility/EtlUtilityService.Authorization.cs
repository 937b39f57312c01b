/*
 * Works out which feed individuals fail the ETL authorization filters. There are two filters: a
 * hierarchy walk that starts at top managers and follows the stored individual-to-individual links
 * downward, and an email filter read from the EtlEmailFilter setting. A filter with no entries is
 * not applied. The returned objects are the instances in extUsers, with UnauthorizedHierarchy
 * and/or UnauthorizedEmail set on them, and they are deduplicated by email when the email filter
 * applies.
 */
using System.Security.Cryptography;
using Attain.Contract;
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Utility;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Attain.Core.Contract.Aspects;

namespace Attain.Core.Utility
{
    public partial class EtlUtilityService : UtilityService, IEtlUtilityService
    {
        [LogBefore("get unauthorized ETL users")]
        private ICollection<EtlIndividualModel> GetUnauthorized(ICollection<EtlIndividualModel> extUsers)
        {
            // The setting is lower-cased, trimmed and split on commas, and blank pieces are
            // dropped. For example, " alpha, ,beta" gives ["alpha", "beta"].
            string? emailFilter = Db.Set<REFSetting>().GetSetting<string>(x => x.EtlEmailFilter).ToLower().Trim();
            List<string> emailFilters = emailFilter.Split(',').Select(x => x.Trim()).Where(x => x != "").ToList();
            List<string> hierarchyFilters = GetHierarchyFilters();
            List<string> usersAuthorizedByHierarchy = new List<string>();
            List<string> usersAuthorizedByEmail = new List<string>();

            if (hierarchyFilters.Count > 0)
            {
                // Top managers are the feed entries whose email is among the hierarchy filters,
                // and they count as authorized.
                List<string> topManagers =
                    extUsers.Where(x => hierarchyFilters.Contains(x.Email)).Select(x => x.Email).ToList();
                List<string> stepManagers = new List<string>(topManagers);
                usersAuthorizedByHierarchy.AddRange(stepManagers);
                bool go = true;
                // Each round maps the current managers' emails to their individuals, takes the
                // children of those individuals from CORIndToInd, maps the children back to
                // lower-cased logins and keeps the feed entries not yet authorized. The walk stops
                // when a round adds nobody. Skipping emails already authorized also ends the loop
                // if the hierarchy has a cycle.
                while (go)
                {
                    List<string> stepManagersEmails = extUsers.Where(x => stepManagers.Contains(x.Email))
                        .Select(x => x.Email)
                        .ToList();

                    List<int?> stepManagersIndIds = Db.Set<CORAccount>()
                        .Where(x => stepManagersEmails.Contains(x.Login) && x.IndId.HasValue)
                        .Select(x => x.IndId)
                        .ToList();

                    List<int> xusersInAttainIndIds = Db.Set<CORIndToInd>()
                        .Where(x => stepManagersIndIds.Contains(x.ParentId))
                        .Select(x => x.ChildId)
                        .ToList();

                    List<string> xusersInAttain = Db.Set<CORAccount>()
                        .Where(x => x.IndId.HasValue && xusersInAttainIndIds.Contains(x.IndId.Value))
                        .Select(x => x.Login.ToLower())
                        .ToList();

                    List<string> usersAuthorized = extUsers.Where(x => xusersInAttain.Contains(x.Email))
                        .Where(x => !usersAuthorizedByHierarchy.Contains(x.Email))
                        .Select(x => x.Email).ToList();

                    usersAuthorizedByHierarchy.AddRange(usersAuthorized);

                    stepManagers = usersAuthorized;
                    go = usersAuthorized.Count > 0;
                }
            }

            if (emailFilter != "")
            {
                // This is a substring match: an email is authorized if it contains any filter
                // piece.
                usersAuthorizedByEmail = extUsers.Where(x => emailFilters.Any(y => x.Email.Contains(y)))
                    .Select(x => x.Email).ToList();
            }

            List<EtlIndividualModel> unAuthorized = new List<EtlIndividualModel>();

            if (hierarchyFilters.Count > 0)
            {
                // Everyone the walk did not reach fails the hierarchy filter, and the flag is set
                // before the email pass adds further entries.
                unAuthorized.AddRange(
                    extUsers.Where(x => !usersAuthorizedByHierarchy.Contains(x.Email))
                );
                unAuthorized.ForEach(a => a.UnauthorizedHierarchy = true);
            }

            if (emailFilter != "")
            {
                unAuthorized.AddRange(
                    extUsers.Where(x => !usersAuthorizedByEmail.Contains(x.Email))
                );

                // Grouping keeps the first object per email, so someone who fails both filters
                // appears once, carrying both flags.
                unAuthorized = unAuthorized.GroupBy(x => x.Email).Select(x => x.First()).ToList();

                // Entries that are here only for the hierarchy filter are not marked
                // UnauthorizedEmail.
                foreach (EtlIndividualModel user in unAuthorized.Where(x => !usersAuthorizedByEmail.Contains(x.Email)))
                {
                    user.UnauthorizedEmail = true;
                }
            }

            return unAuthorized;
        }
    }
}
