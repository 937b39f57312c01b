/*
 * Reads individuals and their permit links through the EF Core context `Db` (from
 * `UtilityService`), always without change tracking. `GetIndByIdAsync` returns one profile, plus a
 * download flag from a second query over the same filters. The other methods each take a batch of
 * ids, filter them, run one or two queries, and group the rows in memory with lookups.
 * `GetIndLinksForBillfishAsync` joins permit links to their link types, loads names and e-mails
 * for every linked individual, and builds one result per requested permit id from numbered link
 * slots.
 */
using Attain.Contract;
using Attain.Contract.Models;
using Attain.Contract.Models.Ai;
using Attain.Core.Contract;
using Attain.Core.Contract.Utility;
using Attain.Storage;
using Attain.Storage.Entities;
using Attain.Storage.Logging;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Core.Utility
{
    [ServiceExport(typeof(IIndividualsUtilityService), typeof(IUtilityService))]
    public partial class IndividualsUtilityService : UtilityService, IIndividualsUtilityService
    {

        public async Task<IndItemModel?> GetIndByIdAsync(int indId, CancellationToken cancellationToken = default)
        {
            // Forwards with `includeInactive` false, so only active individuals are found.
            return await GetIndByIdAsync(indId, false, cancellationToken);
        }

        public async Task<IndItemModel?> GetIndByIdAsync(int indId, bool includeInactive, CancellationToken cancellationToken = default)
        {
            var q = Db.IndTbl.AsNoTracking();
            if (!includeInactive)
                q = q.Where(a => a.IsActive);

            // A one-element `Contains` filter, which matches rows whose `IndId` equals `indId`.
            q = q.Where(a => new[] { indId }.Contains(a.IndId));

            // Takes the first matching row with no ordering, and maps the entity's column names
            // onto the model's `Ind*` properties.
            var temp = await q.Select(a => new IndItemModel()
            {
                IndId = a.IndId,
                IndEmail = a.IndEmail,
                IndFirstName = a.FirstName,
                IndMi = a.Mi,
                IndLastName = a.LastName,
                IndSuffix = a.Suffix,
                IndPrefix = a.Prefix,
                IndTitle = a.Title,
                IndWorkPhone = a.WorkPhone,
                IndMobilePhone = a.MobilePhone,
                IndOtherPhone = a.OtherPhone,
                IndAddressLine1 = a.IndAddress,
                IndAddressLine2 = a.IndAddress2,
                IndCity = a.AddrCity,
                IndState = a.AddrState,
                IndZipcode = a.Zip,
                IndForeignStringAddress = a.IndForeignStringAddress,
                IsEmailActive = a.IsEmailActive,


            }).FirstOrDefaultAsync(cancellationToken);

            if (temp == null)
            {
                return null;
            }

            // Runs only when a row was found, so this reuses `q` with the same filters; the flag
            // is true when `FileToDownload` has non-whitespace text.
            temp.ShouldDownload = await q.Select(a => !String.IsNullOrWhiteSpace(a.FileToDownload)).FirstAsync();

            return temp;
        }

        /// <summary>
        /// Fetches contracted LMO service assignments for the individual.
        /// </summary>
        public async Task<List<IndLmoServiceModel>> GetIndLmoServiceAssignmentsAsync(int indId, CancellationToken cancellationToken = default)
        {
            // Only contract rows that have a `Service` are kept. Rows sharing the same
            // `transaction_code`, `Large` and `Small` collapse into one assignment, whose label
            // and menu path come from the group's first row.
            var rows = await Db.IndContractTbl.AsNoTracking()
                .Where(a => a.IndId == indId)
                .Where(a => a.Service != null)
                .GroupBy(a => new { a.transaction_code, a.Large, a.Small })
                .Select(a => new
                {
                    ServiceTransactionCode = a.Key.transaction_code,
                    ServiceLabel = a.First().Service!.DisplayName,
                    ServicePath = a.First().Service!.ModuleMenuPath,
                    Large = a.Key.Large,
                    Small = a.Key.Small
                })
                .ToListAsync(cancellationToken);

            // The model is built in memory after the query has been read.
            return rows.Select(a => new IndLmoServiceModel
            {
                ServiceTransactionCode = a.ServiceTransactionCode!,
                AttainServiceLabel = a.ServiceLabel,
                ServicePath = a.ServicePath,
                Large = a.Large,
                Small = a.Small
            }).ToList();
        }

        /// <summary>
        /// Fetches departments associated with the individuals, grouped by individual ID.
        /// </summary>
        public async Task<IReadOnlyDictionary<int, IReadOnlyList<IndDepartmentItemModel>>> GetDepartmentsByIndIdsAsync(int[] indIds, CancellationToken cancellationToken = default)
        {
            // Null input counts as empty, ids of zero or below are dropped and duplicates removed;
            // for example, [5, 0, 5, -1, 7] becomes [5, 7].
            var ids = (indIds ?? [])
                .Where(id => id > 0)
                .Distinct()
                .ToArray();

            // Returns early without touching the database when no usable id remains.
            if (ids.Length == 0)
                return new Dictionary<int, IReadOnlyList<IndDepartmentItemModel>>();

            var rows = await Db.CORIndToDepartmentTbl.AsNoTracking()
                .Where(a => ids.Contains(a.IndId) && a.Department != null)
                .Select(a => new
                {
                    a.IndId,
                    a.DepartmentId,
                    Title = a.Department!.Title,
                    IsActive = a.Department!.Active
                })
                .ToListAsync(cancellationToken);

            // Groups the fetched rows by individual, so each id is read from memory and no further
            // query runs.
            var byInd = rows.ToLookup(x => x.IndId);
            // Every surviving id gets an entry, even one with no rows, because a lookup yields an
            // empty sequence for a missing key. A department is dropped only when its id is 23 and
            // its title equals "BOR", ignoring case.
            return ids.ToDictionary(
                id => id,
                id => (IReadOnlyList<IndDepartmentItemModel>)byInd[id]
                    .Where(x => !(x.DepartmentId == 23 && String.Equals(x.Title, "BOR", StringComparison.OrdinalIgnoreCase)))
                    .Select(x => new IndDepartmentItemModel
                    {
                        IndId = x.IndId,
                        DepartmentId = x.DepartmentId,
                        Title = x.Title!,
                        IsActive = x.IsActive
                    })
                    .ToList());
        }

        /// <summary>
        /// Fetches links for the given individuals, including their admin/proxy for permission checks.
        /// </summary>
        public async Task<IReadOnlyDictionary<int, IndLinksResultModel>> GetIndLinksForBillfishAsync(int[] indIds, CancellationToken cancellationToken = default)
        {
            if (indIds is null || indIds.Length == 0)
                return new Dictionary<int, IndLinksResultModel>();

            // The requested ids are matched against `PermitId`. Each link is joined to its
            // `VersionPermitLinkTbl` row, and a null `LinkType` becomes an empty, trimmed string.
            var all = await Db.CORIndToPermitTbl.AsNoTracking()
                .Where(a => indIds.Contains(a.PermitId))
                .Join(
                    Db.VersionPermitLinkTbl.AsNoTracking(),
                    l => l.VersionPermitLinkId,
                    vpl => vpl.Id,
                    (l, vpl) => new
                    {
                        PermitIndId = l.PermitId,
                        IndId = l.IndId,
                        LinkType = (vpl.LinkType ?? String.Empty).Trim()
                    })
                .ToListAsync(cancellationToken);

            var lookup = all.ToLookup(l => l.PermitIndId);
            // Gathers each distinct linked individual, so one query loads all names and e-mails.
            var allIndLinkedIds = all
                .Select(l => l.IndId)
                .Distinct()
                .ToArray();

            var nameById = await Db.IndTbl.AsNoTracking()
                .Where(a => allIndLinkedIds.Contains(a.IndId))
                .Select(a => new { a.IndId, a.FirstName, a.LastName, a.IndEmail })
                .ToDictionaryAsync(a => a.IndId, cancellationToken);


            // Fetch the first admin/proxy for each individual (first PRX: link)
            var accessIds = await Db.CORIndToPermitTbl.AsNoTracking()
                .Where(a => indIds.Contains(a.PermitId) && a.VersionPermitLinkVw != null)
                .Where(a => a.VersionPermitLinkVw!.LinkType == "PRX:")
                .ToListAsync(cancellationToken);

            // Groups the `PRX:` rows by permit, for the per-permit lookup below.
            var accessLookup = accessIds.ToLookup(a => a.PermitId);

            var results = new Dictionary<int, IndLinksResultModel>();
            
            // A duplicate id in `indIds` rebuilds and overwrites the same dictionary entry.
            foreach (var pid in indIds)
            {
                // The first `PRX:` row, in whatever order the database returned it; null when the
                // permit has none.
                var adminLink = accessLookup[pid].FirstOrDefault();

                // Returns the proxy's trimmed full name, but only when that individual also
                // appears among the joined links for this permit and has a loaded name; otherwise
                // it returns null.
                string? AdminData(Func<CORIndToPermit, int> selector)
                {
                    if (adminLink == null) return null;
                    var row = all.FirstOrDefault(r => r.PermitIndId == pid && r.IndId == selector(adminLink));
                    if (row == null || !nameById.TryGetValue(row.IndId, out var ind)) return null;
                    var name = ComposeFullName(ind.FirstName, ind.LastName);
                    return !string.IsNullOrWhiteSpace(name)
                        ? name.Trim()
                        : null;
                }

                string? AdminEmail(Func<CORIndToPermit, int> selector)
                {
                    // Unlike `AdminData`, this checks only that the proxy's id is in `nameById`.
                    return adminLink != null && nameById.TryGetValue(selector(adminLink), out var ind) ? ind.IndEmail : null;
                }

                // Picks this permit's first link whose type matches slot `idx` according to
                // `TypeEquals`, and returns an empty string when none matches. The name is passed
                // to `BuildLink` only when `includeName` is set and it is not blank.
                string Map(int idx, bool includeName)
                {
                    var row = lookup[pid].FirstOrDefault(r => TypeEquals(r.LinkType, idx));
                    if (row == null) return string.Empty;

                    var name = includeName && nameById.TryGetValue(row.IndId, out var n) ? ComposeFullName(n.FirstName, n.LastName) : null;
                    return BillfishUrlPolicy.BuildLink(pid, row.IndId, idx,
                        string.IsNullOrWhiteSpace(name) ? null : name.Trim());
                }

                var endo1 = Map(1, true);
                var endo2 = Map(2, true);
                var endoBillerAndPayment = string.Empty;
                // When slot 1 is empty, slot 2 alone is used and tagged as the agent; for example,
                // an empty slot 1 and a slot 2 of "L2" give "L2 (Agent)". Otherwise both are
                // joined: "L1, L2", or slot 1 stands alone when slot 2 is empty. Both empty give "".
                if (string.IsNullOrEmpty(endo1))
                {
                    endoBillerAndPayment = string.IsNullOrEmpty(endo2) ? string.Empty : string.Concat(endo2, " (Agent)");
                }
                else
                {
                    endoBillerAndPayment = string.IsNullOrEmpty(endo2) ? endo1 : endo1 + ", " + endo2;
                }
                var permitCores = endoBillerAndPayment;
                string? leaseData = null;

                // A case-insensitive substring check. If the phrase appears, the whole combined
                // text is moved to `LeaseData` and `PermitCores` is left empty.
                if (permitCores.ToLower().Contains("permit id credentials not found."))
                {
                    leaseData = permitCores;
                    permitCores = string.Empty;
                }

                // Each remaining field is built from one numbered slot. Slot 3 includes the
                // person's name, while slots 5, 6, 7, 8 and 10 produce links without names.
                results[pid] = new IndLinksResultModel
                {
                    PermitCores = permitCores,
                    LeaseData = leaseData,
                    FirstPRXId = AdminData(a => a.IndId),
                    FirstPRXEmail = AdminEmail(a => a.IndId),
                    FirstDesignee = Map(3, true),
                    AdaAssistance = Map(5, false),
                    Returalbe = Map(6, false),
                    ApplicantProxyDocument = Map(7, false),
                    DlApplicant = Map(8, false),
                    BiologicalSample = Map(10, false),
                };
            }

            return results;
        }        
    }
}
