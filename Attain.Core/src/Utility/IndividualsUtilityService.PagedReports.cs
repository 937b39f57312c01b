/*
 * Saves edits to an individual's record under the acting web user, and returns a filtered, paged
 * list of the people under a manager. GetIndividualsAsync first walks the whole reporting chain
 * with GetReportsRecursivelyAsync. It then composes one IQueryable of open individuals and narrows
 * it with each non-empty filter, the direct or indirect choice, ApplyScopeFilter and ApplySearch.
 * Finally it projects the rows to IndModel and pages them. Apart from the chain walk, which runs
 * one query per person visited, nothing reaches the database until the page is materialized.
 */
using Attain.Contract;
using Attain.Contract.Enums;
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Utility;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Core.Utility
{
    [ServiceExport(typeof(IIndividualsUtilityService), typeof(IUtilityService))]
    public partial class IndividualsUtilityService : UtilityService, IIndividualsUtilityService
    {
        public async Task ChangeIndividualAsync(IndModel individual, string agencyAbbrev)
        {
            // The mapped entity is used only when no stored row has this IndKey, in which case it
            // is added as a new row.
            var ind = mapper.Map<CORInd>(individual);
            var existing = await Db.CORInds
                .Include(x => x.ChangedBy).Include(x => x.Comments).SingleOrDefaultAsync(x => x.IndKey == individual.IndKey);
            // For an existing row, the model's values are mapped onto the tracked entity so change
            // tracking records the updates; gp is whichever entity will be saved.
            var gp = existing is not null ? mapper.Map(individual, existing) : Db.Add(ind).Entity;
            // The acting user is matched by logon, ignoring case, and SingleOrDefaultAsync throws
            // if two rows match. The edited row's comments are included above so the new comment
            // joins the loaded collection.
            var user = await Db.CORInds.SingleOrDefaultAsync(ci => ci.UsrName.ToLower() == WebUser.ToLower());
            // With no matching user, InvalidOperationException is thrown before saving, so neither
            // the record change nor the comment is persisted.
            if (user is not null)
            {
                // A null, empty or whitespace comment adds nothing, but the change stamp below is
                // still applied.
                if (!string.IsNullOrWhiteSpace(individual.Comment))
                {
                    // Now is read once so the stamp and the create date agree; the stamp is the
                    // Ticks of CreateDate written as a string.
                    var lastUpdated = Now;
                    gp.Comments.Add(new AUListComment
                    {
                        CommentText = individual.Comment,
                        ConcurrencyStamp = lastUpdated.Ticks.ToString(),
                        CreateDate = lastUpdated,
                        ingestSource = "Individual Manager"
                    });
                }
                gp.ChangedById = user.IndId;
                // This reads Now again, so RowChangeDate can differ slightly from the comment's
                // CreateDate.
                gp.RowChangeDate = Now;
            }
            else throw new InvalidOperationException("Unknown user: " + WebUser);
            // One save commits the record and the comment together.
            await Db.SaveChangesAsync();
        }

        public async Task<PagedResultModel<IndModel>> GetIndividualsAsync(int managerId, IndividualFilter filter)
        {
            var reportsIds = new List<int>();

            // reportsIds holds every id in the chain below the manager; the Indirect choice and
            // the scope filter read it.
            await GetReportsRecursivelyAsync(managerId, reportsIds);

            // Build the query
            var query = Db.CORIndToInd
                .Include(x => x.Role)
                .Include(x => x.Child)
                .ThenInclude(c => c.Status)
                .Where(link => link.ParentId == managerId
                               && link.Role.Mask.HasFlag(Role.LegacyRefUser)
                               && link.Child.Status.Open)
                .Select(link => link.ChildId);
            // The base set drops the manager and closed statuses, and keeps only individuals whose
            // organization is listed in SYSDefaultOrganization.
            var individuals = Db.CORInds
                .Where(ind => ind.Status.Open
                              && ind.IndId != managerId
                              && Db.SYSDefaultOrganization.Any(org => org.OrganizationId == ind.OrganizationId));
            // Each array filter applies only when non-empty, so an empty array means no
            // restriction; a null array would throw on Length.
            if (filter.BodyBasin.Length > 0) individuals = individuals.Where(ind => ind.Organization.WsdOrganizationMaps.Any(map => filter.BodyBasin.Contains(map.WsdOrganization.SeagId)));
            // BodyUse keeps individuals who have a WSDUseAssmtSum row whose basin SeagId is
            // listed.
            if (filter.BodyUse.Length > 0) individuals = individuals.Where(ind => Db.WSDUseAssmtSum.Any(m => filter.BodyUse.Contains(m.Basin.SeagId) && ind.IndId == m.IndId));
            if (filter.ReportingLevel.Length > 0) individuals = individuals.Where(ind => filter.ReportingLevel.Contains(ind.MitCategoryCode));
            
            if (filter.Organizations.Length > 0) individuals = individuals.Where(ind => filter.Organizations.Contains(ind.OrganizationId));
            // Direct keeps those linked straight to the manager by a LegacyRefUser link; Indirect
            // keeps the chain members in reportsIds that are not linked straight to the manager.
            // Any other value adds no condition.
            if (filter.ReportsTo == ReportingToSelection.Direct) individuals = individuals.Where(ind => query.Contains(ind.IndId));
            else if (filter.ReportsTo == ReportingToSelection.Indirect) individuals = individuals.Where(ind => reportsIds.Contains(ind.IndId) && !query.Contains(ind.IndId));
            // Roles needs a link to the manager with a listed role id, whatever ReportsTo is.
            if (filter.Roles.Length > 0) individuals = individuals.Where(ind => Db.CORIndToInd.Any(link => link.ChildId == ind.IndId && link.ParentId == managerId && filter.Roles.Contains(link.RoleId)));
            if (filter.Scope.Length > 0) individuals = ApplyScopeFilter(managerId, reportsIds, individuals, filter);

            if (filter.Search is not null) individuals = ApplySearch(individuals, filter);
            
            // Name is built from both parts, e.g. first "Ann", last "Lee" gives "Ann Lee", and an
            // empty first name gives "Lee"; the projection is translated into SQL.
            var individualPagination = individuals.Select(ind => new IndModel
                        {
                            IndKey = ind.IndKey.ToString(),
                            Name = (string.IsNullOrEmpty(ind.IndFirstName) ? "" : ind.IndFirstName + " ") + ind.IndLastName,
                            Org = ind.Organization.OrganizationLegalName,
                            Email = ind.IndPrimaryEmail,
                            LastSignIn = ind.LastSignInDate,
                            Status = ind.Status.Name,
                            OrgKey = ind.Organization.OrganizationKey.ToString(),
                            Scope = ind.MitCategoryCode,
                            Logon = ind.UsrName,
                            Id = ind.IndId,
                            OrgId = ind.OrganizationId,
                            RollupMode = ind.RollupMode,
                            AgencyAbbrev = ind.Organization.OrganizationTypeCode
                        })
                        .Paginate(filter);
            // Paginate supplies the page query and counts; only Results is executed here.
            var result = new PagedResultModel<IndModel>
            {
                Results = await individualPagination.Results.ToArrayAsync(),
                PageCount = individualPagination.PageCount,
                RowCount = individualPagination.RowCount
            };
            return result;
        }

        /// <summary>
        /// Builds a role-based set matching ReportsTo: links straight to the manager, chain members
        /// linked through another parent, or either one for Both. With an empty Roles array this
        /// set matches no one.
        /// </summary>
        private IQueryable<CORInd> ApplyScopeFilter(int managerId, List<int> reportsIds, IQueryable<CORInd> individuals, IndividualFilter filter)
        {
            IQueryable<CORInd>? scopeRoleIds = null;
            switch (filter.ReportsTo)
            {
                case ReportingToSelection.Direct:
                    scopeRoleIds = Db.CORInds.Where(ind => Db.CORIndToInd.Any(link => link.ChildId == ind.IndId && link.ParentId == managerId && filter.Roles.Contains(link.RoleId)));
                    break;
                case ReportingToSelection.Indirect:
                    scopeRoleIds = Db.CORInds.Where(ind => reportsIds.Contains(ind.IndId) && Db.CORIndToInd.Any(link => link.ChildId == ind.IndId && link.ParentId != managerId && filter.Roles.Contains(link.RoleId)));
                    break;
                case ReportingToSelection.Both:
                    scopeRoleIds = Db.CORInds.Where(ind => Db.CORIndToInd.Any(link => link.ChildId == ind.IndId && link.ParentId == managerId && filter.Roles.Contains(link.RoleId))
                                                || (reportsIds.Contains(ind.IndId) && Db.CORIndToInd.Any(link => link.ChildId == ind.IndId && link.ParentId != managerId && filter.Roles.Contains(link.RoleId))));
                    break;
            }
            // If any scope value is below 4, an individual is kept when its MitCategoryCode is
            // listed or it is in the role set, e.g. Scope [2,5] keeps codes 2 and 5. Otherwise,
            // e.g. [4,5], only the role set applies, and if ReportsTo matched no case the scope
            // adds no condition.
            if (filter.Scope.Any(x => x < 4))
            {
                individuals = individuals.Where(ind => filter.Scope.Contains(ind.MitCategoryCode) || (scopeRoleIds != null && scopeRoleIds.Contains(ind)));
            }
            else if (scopeRoleIds != null)
            {
                individuals = individuals.Where(ind => scopeRoleIds.Contains(ind));
            }

            return individuals;
        }
        /// <summary>
        /// Depth-first walk: each level's direct reports are appended, then each one is searched in
        /// turn. An id reached through two parents is added and searched only once.
        /// </summary>
        private async Task GetReportsRecursivelyAsync(int managerId, List<int> allReportsIds)
        {
            var directReports = await Db.Set<CORIndToInd>()
                .Include(x => x.Role)
                .Include(x => x.Child)
                .ThenInclude(c => c.Status)
                .Where(link => link.ParentId == managerId
                               && link.Role.Mask.HasFlag(Role.LegacyRefUser)
                               && link.Child.Status.Open)
                .Select(link => link.ChildId)
                .ToListAsync();
            directReports = directReports.Except(allReportsIds).ToList();

            // An empty result ends that branch of the recursion.
            if (directReports.Any())
            {
                allReportsIds.AddRange(directReports);

                foreach (var reportId in directReports)
                {
                    await GetReportsRecursivelyAsync(reportId, allReportsIds);
                }
            }
        }
        private static IQueryable<CORInd> ApplySearch(IQueryable<CORInd> individuals, IndividualFilter filter)
        {
            // Each non-null search field adds an AND condition, and LIKE with % on both sides
            // matches a substring.
            if (filter.Search is null) return individuals;
            if (filter.Search.IndividualName is not null)
            {
                individuals = individuals.Where(ind => EF.Functions.Like(ind.IndLastName, $"%{filter.Search.IndividualName}%")
                                                        || EF.Functions.Like(ind.IndFirstName, $"%{filter.Search.IndividualName}%"));
            }
            if (filter.Search.OrgName is not null)
            {
                individuals = individuals.Where(ind => EF.Functions.Like(ind.Organization.OrganizationLegalName, $"%{filter.Search.OrgName}%"));
            }
            if (filter.Search.OrgId is not null)
            {
                // Contains on the site id is also translated as a substring match.
                individuals = individuals.Where(ind => ind.Organization.OrganizationSiteId.Contains(filter.Search.OrgId));
            }
            if (filter.Search.BodyId is not null)
            {
                // BodyId is matched against first name, last name and email.
                individuals = individuals.Where(ind => EF.Functions.Like(ind.IndFirstName, $"%{filter.Search.BodyId}%")
                || EF.Functions.Like(ind.IndLastName, $"%{filter.Search.BodyId}%")
                || ind.IndPrimaryEmail.Contains(filter.Search.BodyId));
            }
            return individuals;
        }
    }
}
