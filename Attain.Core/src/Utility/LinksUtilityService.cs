/*
 * Creates, reads, updates and deletes links between achievements, individuals and organizations,
 * each stored as a row in its own EF Core join set (ach-to-ach, ach-to-ind, ind-to-ind,
 * ach-to-org, ind-to-org). CreateAsync, UpdateAsync and DeleteAsync lower-case the model's child
 * and parent type strings and branch on the pair. Each branch checks permissions through
 * Utility.Security, runs RelationLoopExistsAsync for the ach and ind hierarchies before writing,
 * saves, and then calls inheritance, peer-view, suggestion or approval updates. GetLinkTypes
 * supplies a default link type when CreateAsync receives none. Create and update results get a
 * display glyph from LinkTypeIdToCharacter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Misc;
using Attain.Core.Contract.Utility;
using Attain.Contract.Models;
using Attain.Contract.Enums;
using Attain.Storage;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Core.Utility
{
    [ServiceExport(typeof(ILinksUtilityService), typeof(IUtilityService))]
    public class LinksUtilityService : UtilityService, ILinksUtilityService
    {
        /// <summary>
        /// Db, Log and Utility are not declared in this class; the constructor only forwards
        /// coreDependencies to UtilityService.
        /// </summary>
        public LinksUtilityService(CoreDependencies coreDependencies) : base(coreDependencies)
        {
        }

        /// <summary>
        /// Returns the link types whose two subjects match the subjects of the two item types, in
        /// either order. Each type is marked Active when it is configured in REFTypeToLinkType for
        /// one chosen main type. Either type id may be 0 or unknown; its subject then counts as 0
        /// and matches any subject. CreateAsync calls this with includeDisabled false to pick a
        /// default.
        /// </summary>
        [LogBefore("get link types for items of types #{item1TypeId} #{item2TypeId}")]
        public ICollection<LinkTypeModel> GetLinkTypes(int item1TypeId, int item2TypeId, bool includeDisabled)
        {
            var item1Type = Db.Set<REFType>().Include(t => t.Subject).FirstOrDefault(x => x.Id == item1TypeId);
            var item2Type = Db.Set<REFType>().Include(t => t.Subject).FirstOrDefault(t => t.Id == item2TypeId);

            int item1SubjectId = item1Type?.SubjectId ?? 0;
            int item2SubjectId = item2Type?.SubjectId ?? 0;

            // Main type choice, traced: item1 of subject "ind" and item2 of subject "ach" give
            // item2TypeId; item1TypeId 0 with item2TypeId 7 gives 7; every other case gives
            // item1TypeId, which may itself be 0.
            int mainType = item1Type?.Subject.InternalRef == "ind"
              && item2Type?.Subject.InternalRef == "ach"
                ? item2TypeId
                : item1TypeId == 0 && item2TypeId != 0 ? item2TypeId : item1TypeId;

            // Get the linkTypesEnabled from the database.
            var linkTypesEnabled = Db.Set<REFTypeToLinkType>()
                                     .Where(x => x.TypeId == mainType)
                                     .Select(x => x.LinkTypeId)
                                     .Distinct()
                                     .ToList();

            // Matches a link type whose Subject1/Subject2 equal the item subjects in either order.
            // With subjects 2 and 3, link types (2,3) and (3,2) both match; with both subjects 0,
            // every link type matches. ToList runs the query before Select, so ToModel and the
            // Contains check run in memory.
            var linkTypes = Db.Set<REFLinkType>()
                             .Include(t => t.Subject1)
                             .Include(t => t.Subject2)
                             .Where(x => ((item1SubjectId == 0 || x.Subject1Id == item1SubjectId) && (item2SubjectId == 0 || x.Subject2Id == item2SubjectId))
                                                 || ((item1SubjectId == 0 || x.Subject2Id == item1SubjectId) && (item2SubjectId == 0 || x.Subject1Id == item2SubjectId)))
                             .Distinct()
                             .ToList()
                             .Select(t =>
                             {
                                 // ToModel receives item1's subject, or item2's when item1 has
                                 // none.
                                 var linkType = t.ToModel(item1SubjectId != 0 ? item1SubjectId : item2SubjectId);
                                 // Set active status based on linkTypesEnabled list
                                 linkType.Active = linkTypesEnabled.Contains(linkType.Id);
                                 return linkType;
                             }).ToList();

            // Without includeDisabled, only link types found in linkTypesEnabled are returned. An
            // empty configuration for mainType then yields an empty list.
            if (!includeDisabled)
            {
                linkTypes = linkTypes.Where(x => x.Active).ToList();
            }

            return linkTypes;
        }

        /// <summary>
        /// Reports whether linking parent above child would close a cycle. It walks down the
        /// hierarchy from the start ids in levelIds, one level per query, and collects every
        /// descendant. A loop exists when a descendant is among parentsToCheck. Example: with rows
        /// 2→3 and 3→1, linking parent 1 over child 2 gives levelIds [2], then [3], then [1].
        /// Because 1 is in parentsToCheck, the method throws. For "ach", tempLinks must be an
        /// IList&lt;AchItemLinkedModel&gt;, and for "ind" an IList&lt;IndItemLinkedModel&gt;, or
        /// the casts throw InvalidCastException.
        /// </summary>
        public async Task<bool> RelationLoopExistsAsync<T>(int parentId, int childId, string type, IList<T> tempLinks = null, Tuple<int, int> updatingLink = null) where T : CoreItemModel
        {
            // Fixed to true, so a found loop ends in AttainException and the return true below is
            // not reached.
            bool throwException = true;
            string loopError = "You cannot link the item as this would create a hierarchy loop.";

            var allChildrenIds = new List<int>();
            var levelIds = new List<int>();
            var parentsToCheck = new List<int>();

            // With both ids 0, the starts and the parents to look for both come from tempLinks,
            // split by LinkSide.
            if (parentId == 0 && childId == 0)
            { // For admin bulk loader and other linking.
                if (type == "ach" && tempLinks != null)
                {
                    levelIds = ((IList<AchItemLinkedModel>)tempLinks).Where(x => x.LinkSide == "child").Select(x => x.Id).ToList();
                    parentsToCheck.AddRange(((IList<AchItemLinkedModel>)tempLinks).Where(x => x.LinkSide == "parent").Select(x => x.Id));
                }
                else if (type == "ind" && tempLinks != null)
                {
                    levelIds = ((IList<IndItemLinkedModel>)tempLinks).Where(x => x.LinkSide == "child").Select(x => x.Id).ToList();
                    parentsToCheck.AddRange(((IList<IndItemLinkedModel>)tempLinks).Where(x => x.LinkSide == "parent").Select(x => x.Id));
                }

                // An item listed on both sides is a loop before any query runs. For example, child
                // ids [4,5] and parent ids [5] share 5.
                if (levelIds.Intersect(parentsToCheck).Any())
                {
                    throw new AttainException(loopError);
                }
            }
            else if (childId == 0)
            { // Creating link from child, user cannot pick children types.
                if (type == "ach" && tempLinks != null)
                {
                    levelIds = ((IList<AchItemLinkedModel>)tempLinks).Where(x => x.LinkSide == "child")
                        .Select(x => x.Id).ToList();
                }
                else if (type == "ind" && tempLinks != null)
                {
                    levelIds = ((IList<IndItemLinkedModel>)tempLinks).Where(x => x.LinkSide == "child")
                        .Select(x => x.Id).ToList();
                }

                // The fixed parentId is the only item whose appearance below the new children
                // would mean a loop.
                parentsToCheck.Add(parentId);
            }
            else if (parentId == 0)
            { // Creating link from parent.
                // The fixed child is the start of the walk, and every parent chosen in tempLinks
                // is looked for beneath it.
                levelIds.Add(childId);
                if (type == "ach" && tempLinks != null)
                {
                    parentsToCheck.AddRange(((IList<AchItemLinkedModel>)tempLinks).Where(x => x.LinkSide == "parent").Select(x => x.Id).ToList());
                }
                else if (type == "ind" && tempLinks != null)
                {
                    parentsToCheck.AddRange(((IList<IndItemLinkedModel>)tempLinks).Where(x => x.LinkSide == "parent").Select(x => x.Id).ToList());
                }
            }
            else if (parentId != 0 && childId != 0)
            { // Items are already created and linked.
                // Fully specified mode used by CreateAsync, UpdateAsync and CreateAchToAchLink:
                // walk down from the child and look for the parent.
                levelIds.Add(childId);
                parentsToCheck.Add(parentId);
            }

            // Check direct loop
            if (parentId == childId && parentId != 0)
            {
                // Self links are rejected in every mode except both-zero. This check runs before
                // any hierarchy query.
                throw new AttainException(loopError);
            }

            // b keeps the loop going while the last level returned at least one child. An empty
            // levelIds returns nothing and stops after one query.
            var b = true;
            if (type == "ach")
            {
                while (b)
                {
                    // The query is rebuilt on each level. When updatingLink is given, the stored
                    // row parent Item1 to child Item2 is skipped, so a link whose direction is
                    // being reversed does not count as an existing path.
                    var baseQuery = updatingLink is null
                        ? Db.Set<CORAchToAch>()
                        : Db.Set<CORAchToAch>()
                            .Where(x => !(x.ParentId == updatingLink.Item1 && x.ChildId == updatingLink.Item2));

                    // levelIds.Contains becomes an IN filter over the current level. The children
                    // found become the next level and are also added to the running list of all
                    // descendants.
                    var lc = await baseQuery.Where(x => levelIds.Contains(x.ParentId))
                        .Select(x => x.ChildId)
                        .ToListAsync();

                    allChildrenIds.AddRange(lc);
                    levelIds = lc;
                    b = lc.Count > 0;
                }
            }
            else if (type == "ind")
            {
                while (b)
                {
                    var baseQuery = updatingLink is null
                        ? Db.Set<CORIndToInd>()
                        : Db.Set<CORIndToInd>()
                            .Where(x => !(x.ParentId == updatingLink.Item1 && x.ChildId == updatingLink.Item2));

                    // Only ind-to-ind rows with RoleId 5 are followed, the same RoleId that
                    // CreateAsync writes and that DeleteAsync and UpdateAsync look up.
                    var lc = await baseQuery.Where(x => levelIds.Contains(x.ParentId) && x.RoleId == 5)
                        .Select(x => x.ChildId)
                        .ToListAsync();

                    allChildrenIds.AddRange(lc);
                    levelIds = lc;
                    b = lc.Count > 0;
                }
            }
            else if (type == "org")
            {
                // Org hierarchies have no loop check. Any other type string skips the walk, so
                // only the checks above apply and the method returns false.
                throw new NotImplementedException("RelationLoopExists is not implemented for org-org linking");
            }

            if (allChildrenIds.Intersect(parentsToCheck).Any())
            {
                if (throwException)
                {
                    throw new AttainException(loopError);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// The link model is changed in place and returned. LinkTypeId may be filled from defaults,
        /// Parent is set in the ach-ind branch, and LinkTypeCharacter is always set. An attempt to
        /// create an existing link is only logged and does not throw. Org pairs skip the default
        /// link type and store no link type.
        /// </summary>
        [LogBefore("create link")]
        public async Task<CoreItemLinkModel> CreateAsync(CoreItemLinkModel coreItemLink)
        {
            // isAdmin here is the account's IsAdmin flag and is passed on to pending agreement
            // processing in the ach-ind branch.
            var acc = AccountContext.Current;
            var isAdmin = acc.IsAdmin;

            // If no specific link type is selected, assign default
            if (coreItemLink.LinkTypeId == 0 && !IsOrgPair(coreItemLink))
            {
                // GetLinkTypes filters out inactive types, so the default is the first active type
                // flagged Default, else the first active type. No active type for the parent and
                // child types means an error.
                var types = GetLinkTypes(coreItemLink.ParentTypeId, coreItemLink.ChildTypeId, false);
                var defaultType = types.Where(x => x.Default).FirstOrDefault() ?? types.FirstOrDefault();
                if (defaultType == null)
                {
                    Log.Error($"No link type configured for these items. Please contact the administrator. Parent: {coreItemLink.ParentType}-{coreItemLink.ParentId} Child: {coreItemLink.ChildType}-{coreItemLink.ChildId}.");
                    throw new AttainException("No link type configured for these items. Please contact the administrator");
                }
                else
                {
                    coreItemLink.LinkTypeId = defaultType.Id;
                }
            }

            // IsSupportedPair returns false for null type strings, so those get
            // NotSupportedException here instead of a null dereference in the branches below.
            if (!IsSupportedPair(coreItemLink))
            {
                throw new NotSupportedException("Only linking achievements or individuals is supported for core items.");
            }

            // A self link needs both the same id and the same type, so ach 5 linked to ind 5
            // passes this check.
            if (coreItemLink.ChildId == coreItemLink.ParentId && coreItemLink.ChildType == coreItemLink.ParentType)
            {
                throw new NotSupportedException("Linking to itself is not supported.");
            }

            // CreateAchToAchLink runs with its defaults, so this path gets the loop check, the
            // inheritance update and suggestions for both achievements.
            if (coreItemLink.ChildType.ToLower() == "ach" && coreItemLink.ParentType.ToLower() == "ach")
            {
                ValidateAchToAchPermissions(coreItemLink, "create");
                await CreateAchToAchLink(coreItemLink);
            }
            else if (coreItemLink.ChildType.ToLower() == "ach" && coreItemLink.ParentType.ToLower() == "ind"
                || coreItemLink.ChildType.ToLower() == "ind" && coreItemLink.ParentType.ToLower() == "ach")
            {
                // The achievement and individual may sit on either side. For example, child "ach"
                // 10 with parent "ind" 4 gives achId 10 and indId 4.
                int achId = coreItemLink.ChildType.ToLower() == "ach" ? coreItemLink.ChildId : coreItemLink.ParentId;
                int indId = coreItemLink.ChildType.ToLower() == "ind" ? coreItemLink.ChildId : coreItemLink.ParentId;

                var ach = await Db.Set<CORAch>()
                    .Include(x => x.Status)
                    .Include(x => x.ItemType)
                    .ThenInclude(x => x.Subject)
                    .FirstOrDefaultAsync(x => x.Id == achId);

                // Permission check: ind2acc
                var secToAch = await Utility.Security.GetSecuritySettingsAsync(achId, "ach");

                // Only the achievement side is checked; the individual's own settings are not
                // consulted.
                if (!secToAch.CanEditAchievement)
                {
                    Log.Warning($"Missing permission to create Ind2Ach link: (IndId: {indId}, AchId: {achId}).");
                    throw new AttainException("Missing permission to create this link.");
                }

                // Hack to get the roleId from the LinkTypeId; role data and the ui
                // combobox for role is no longer on the linking popup
                int roleId = LinkTypeIdToRoleId(coreItemLink.LinkTypeId);
                // The duplicate check includes the role, so one achievement and individual pair
                // can hold several rows with different roles. roleId comes from the link type: for
                // example, link type 14 gives role 8.
                var existingAchToInd = await Db.Set<CORAchToInd>()
                    .SingleOrDefaultAsync(l => l.AchId == achId && l.IndId == indId && l.RoleId == roleId);

                // The existing row is left unchanged and the model is returned without Parent
                // being set.
                if (existingAchToInd is not null)
                {
                    Log.Warning($"Attempt to create a CORAchToInd link that already exists (ID:{existingAchToInd.AchId}-{existingAchToInd.IndId}).");
                }
                else
                {
                    // Link types 8 and 9 count as primary. Validate receives that flag before
                    // anything is written.
                    bool primaryRole = IsPrimaryRole(coreItemLink);
                    coreItemLink.Validate(primaryRole);

                    // Looks up the permission template for the role on the achievement's item
                    // type, where both RoleId and InheritanceRoleId equal the link's role.
                    var achToIndPermissions = Db.Set<SECRoleToItemTypeToPermissionLevel>().FirstOrDefault(x =>
                        x.RoleId == roleId
                        && x.InheritanceRoleId == roleId
                        && x.ItemType.Id == ach.TypeId);

                    // Without a template row, the link gets PermissionLevelId 4, a Full level mask
                    // and only Read permission.
                    int achToIndPermissionsType = achToIndPermissions?.PermissionLevelId ?? 4;
                    PermissionLevel permissionLevelMask = achToIndPermissions?.PermissionLevel?.Mask ?? PermissionLevel.Full;
                    Permission permissionMask = achToIndPermissions == null ? Permission.Read : achToIndPermissions.PermissionMask;

                    var insertedAchToInd = Db.Set<CORAchToInd>().Add(new CORAchToInd
                    {
                        AchId = achId,
                        IndId = indId,
                        RoleId = roleId,
                        LinkTypeId = coreItemLink.LinkTypeId,
                        PermissionLevelId = achToIndPermissionsType,
                        PermissionLevelMask = permissionLevelMask,
                        PermissionMask = permissionMask,
                        MinEffort = coreItemLink.MinEffort,
                        MaxEffort = coreItemLink.MaxEffort,
                        Incentive = coreItemLink.Incentive,
                    });

                    // Saved before the parent model is built and pending agreements are processed,
                    // so that follow-up work sees the new row in the database.
                    await Db.SaveChangesAsync();

                    // Parent is always the achievement, whichever side it was on in the request.
                    coreItemLink.Parent = ach.ToItemModel(Db, false);

                    // Check whether the account has a parent; used for the achievement visibility permissions.
                    bool accHasParent = await Db.Set<CORIndToInd>().CountAsync(x => x.ChildId == acc.IndividualId) > 0;
                    // Collects the individuals recorded as above the current account's individual
                    // in the inheritance table.
                    var pendingAccAgreementIndividualParentIds = await Db.Set<CORIndToIndInheritance>()
                        .Where(x => x.Ind1Id == acc.IndividualId && x.Direction == Direction.Above)
                        .Select(x => x.Ind2Id)
                        .ToListAsync();

                    // Receives the freshly built achievement model plus the current account's
                    // parent facts and admin flag.
                    Utility.Achievements.ProcessPendingAgreementFull(coreItemLink.Parent, pendingAccAgreementIndividualParentIds, acc.IndividualId, accHasParent, isAdmin);

                    // Set approval data if changes were made.
                    if (insertedAchToInd.Entity.RoleId == 3)
                    {
                        // Runs only for RoleId 3, which LinkTypeIdToRoleId returns for every link
                        // type except 14 and 7.
                        Utility.Achievements.SetAndSaveApprovalData(achId);
                    }
                }
            }
            // Linking two users
            else if (coreItemLink.ChildType.ToLower() == "ind" && coreItemLink.ParentType.ToLower() == "ind")
            {
                // Permission check: ind2ind (either side can edit)
                await EnsureCanEditIndToIndLinkAsync(coreItemLink.ParentId, coreItemLink.ChildId);

                // Uses the fully specified mode, so a path from the child down to the parent
                // throws before the duplicate check or any insert.
                await RelationLoopExistsAsync<IndItemLinkedModel>(coreItemLink.ParentId, coreItemLink.ChildId, "ind", null, null);

                // SingleOrDefault expects at most one RoleId 5 row for the exact parent and child
                // pair; the reverse direction is not checked here.
                var existingIndToInd = await Db.Set<CORIndToInd>()
                    .SingleOrDefaultAsync(l => l.ChildId == coreItemLink.ChildId
                            && l.ParentId == coreItemLink.ParentId
                            && l.RoleId == 5);

                if (existingIndToInd is not null)
                {
                    Log.Warning($"Attempt to create a CORIndToInd link that already exists (ID:{existingIndToInd.Id}).");
                }
                else
                {
                    // RoleId is always 5, which is the only role the loop walk and the ind-to-ind
                    // delete and update queries follow.
                    var indToIndLinked = Db.Set<CORIndToInd>().Add(new CORIndToInd
                    {
                        ChildId = coreItemLink.ChildId,
                        ParentId = coreItemLink.ParentId,
                        RoleId = 5,
                        LinkTypeId = coreItemLink.LinkTypeId
                    });
                    // Saved first so the inheritance update works from the stored link.
                    await Db.SaveChangesAsync();

                    // Update inheritance and peer view access.
                    await Utility.Security.LinkIndToIndInheritanceUpdateAsync(indToIndLinked.Entity.ParentId, indToIndLinked.Entity.ChildId);
                    // Both individuals' peer view access may change, so each one is offered a
                    // recalculation.
                    await Utility.Security.RecalcPeerViewAccessIfNeededAsync(indToIndLinked.Entity.ParentId, forceRecalc: false);
                    await Utility.Security.RecalcPeerViewAccessIfNeededAsync(indToIndLinked.Entity.ChildId, forceRecalc: false);
                }
            }
            // Linking Achievement to Organization (AchToOrg)
            else if (IsAchOrgPair(coreItemLink))
            {
                // AchOrgIds puts the achievement first whichever side it was on.
                var (achId, orgId) = AchOrgIds(coreItemLink);

                // Permission check: Ach2Org (same as Ind2Acc)
                var secToAch = await Utility.Security.GetSecuritySettingsAsync(achId, "ach");
                // Only the achievement's edit right is checked; nothing is checked on the
                // organization side.
                if (!secToAch.CanEditAchievement)
                {
                    Log.Warning($"Missing permission to create Ach2Org link: (AchId: {achId}, OrgId: {orgId}).");
                    throw new AttainException("Missing permission to create this link.");
                }

                // Validate organization exists (throws if not found)
                var org = await Db.Set<COROrg>().Where(o => o.Id == orgId).AnyAsync();
                // org is only an existence flag; the organization row itself is not loaded.
                if (!org)
                {
                    throw new AttainException($"Organization #{orgId} not found.");
                }

                // One row per achievement and organization pair is expected; a repeat is logged
                // and nothing is written.
                var existingLink = await Db.Set<CORAchToOrg>()
                    .SingleOrDefaultAsync(l => l.AchId == achId && l.OrgId == orgId);

                if (existingLink is not null)
                {
                    Log.Warning($"Attempt to create a CORAchToOrg link that already exists (ID:{achId}-{orgId}).");
                }
                else
                {
                    // Org link rows carry no link type or role.
                    Db.Set<CORAchToOrg>().Add(new CORAchToOrg
                    {
                        AchId = achId,
                        OrgId = orgId
                    });

                    await Db.SaveChangesAsync();
                }
            }
            // Linking Individual to Organization (IndToOrg)
            else if (IsIndOrgPair(coreItemLink))
            {
                // IndOrgIds puts the individual first whichever side it was on.
                var (indId, orgId) = IndOrgIds(coreItemLink);

                // Permission check: Ind2Org
                var secToInd = await Utility.Security.GetSecuritySettingsAsync(indId, "ind");
                // The individual must be editable; the organization side is not checked.
                if (!secToInd.CanEditIndividual)
                {
                    Log.Warning($"Missing permission to create Ind2Org link: (IndId: {indId}, OrgId: {orgId}).");
                    throw new AttainException("Missing permission to create this link.");
                }

                // Validate organization exists
                var org = await Db.Set<COROrg>().Where(o => o.Id == orgId).AnyAsync();
                // Without the organization, the link is refused before any duplicate check.
                if (!org)
                {
                    throw new AttainException($"Organization #{orgId} not found.");
                }

                // One row per individual and organization pair is expected; a repeat only logs a
                // warning.
                var existingLink = await Db.Set<CORIndToOrg>()
                    .SingleOrDefaultAsync(l => l.IndId == indId && l.OrgId == orgId);

                if (existingLink is not null)
                {
                    Log.Warning($"Attempt to create a CORIndToOrg link that already exists (ID:{indId}-{orgId}).");
                }
                else
                {
                    // Get default role (Member = 2)
                    int roleId = (await Db.Set<SECRole>().FirstAsync(r => r.Mask == Role.Viewer)).Id;

                    // The role is the first SECRole whose mask is Viewer. FirstAsync throws if no
                    // such role exists.
                    Db.Set<CORIndToOrg>().Add(new CORIndToOrg
                    {
                        IndId = indId,
                        OrgId = orgId,
                        RoleId = roleId
                    });

                    // No inheritance or peer-view update follows an org link.
                    await Db.SaveChangesAsync();
                }
            }

            // For org links LinkTypeId stays as supplied, so 0 yields an empty character.
            coreItemLink.LinkTypeCharacter = LinkTypeIdToCharacter(coreItemLink.LinkTypeId);
            return coreItemLink;
        }

        /// <summary>
        /// The comparison ignores case and treats null as no match. It accepts the four ach and ind
        /// combinations plus the four org combinations from IsOrgPair; org-org is refused.
        /// </summary>
        private static bool IsSupportedPair(CoreItemLinkModel link)
        {
            var c = link.ChildType?.ToLower();
            var p = link.ParentType?.ToLower();
            return (c == "ach" && p == "ach") ||
                   (c == "ach" && p == "ind") ||
                   (c == "ind" && p == "ach") ||
                   (c == "ind" && p == "ind") ||
                   IsOrgPair(link);
        }

        private static bool IsOrgPair(CoreItemLinkModel link)
            => IsAchOrgPair(link) || IsIndOrgPair(link);

        /// <summary>
        /// Both settings are loaded, child first, and the link is refused only when neither
        /// individual is editable.
        /// </summary>
        private async Task EnsureCanEditIndToIndLinkAsync(int parentId, int childId)
        {
            var childSec = await Utility.Security.GetSecuritySettingsAsync(childId, "ind");
            var parentSec = await Utility.Security.GetSecuritySettingsAsync(parentId, "ind");

            if (!childSec.CanEditIndividual && !parentSec.CanEditIndividual)
            {
                Log.Warning($"Missing permission to change Ind2Ind link: (parentId: {parentId}, childId: {childId}).");
                throw new AttainException("You don't have permission to link this individual.");
            }
        }

        /// <summary>
        /// Either side may be the organization. The check ignores case, and null types give false.
        /// </summary>
        private static bool IsAchOrgPair(CoreItemLinkModel link)
        {
            var c = link.ChildType?.ToLower();
            var p = link.ParentType?.ToLower();
            return (c == "ach" && p == "org") ||
                   (c == "org" && p == "ach");
        }

        private static bool IsIndOrgPair(CoreItemLinkModel link)
        {
            var c = link.ChildType?.ToLower();
            var p = link.ParentType?.ToLower();
            return (c == "ind" && p == "org") ||
                   (c == "org" && p == "ind");
        }

        /// <summary>
        /// Called only after IsAchOrgPair is true, so ChildType is non-null. For example, child
        /// "org" 3 with parent "ach" 9 gives (9, 3).
        /// </summary>
        private static (int achId, int orgId) AchOrgIds(CoreItemLinkModel link)
        {
            if (link.ChildType.ToLower() == "ach")
                return (link.ChildId, link.ParentId);
            return (link.ParentId, link.ChildId);
        }

        /// <summary>
        /// Called only after IsIndOrgPair is true. For example, child "ind" 4 with parent "org" 2
        /// gives (4, 2).
        /// </summary>
        private static (int indId, int orgId) IndOrgIds(CoreItemLinkModel link)
        {
            if (link.ChildType.ToLower() == "ind")
                return (link.ChildId, link.ParentId);
            return (link.ParentId, link.ChildId);
        }

        /// <summary>
        /// Removes one stored link and runs the follow-up work for its pair, then returns the
        /// model. Parent is only replaced in the ach-ind branch, and LinkTypeCharacter is not set
        /// on this path. A missing link throws ArgumentException.
        /// </summary>
        [LogBefore("delete link")]
        public async Task<CoreItemLinkModel> DeleteAsync(CoreItemLinkModel coreItemLink)
        {
            var acc = AccountContext.Current;
            // Unlike CreateAsync, the admin flag passed to ProcessPendingAgreementFull here comes
            // from comparing RoleId with Role.Administrator.
            var isAdmin = acc.RoleId == (int)Role.Administrator;
            var correlationId = Utils.GenerateCidWithSpace();

            if (!IsSupportedPair(coreItemLink))
            {
                throw new NotSupportedException("Only unlinking achievements and individuals is supported for core items.");
            }

            // Delete ach2ach link
            if (coreItemLink.ChildType.ToLower() == "ach" && coreItemLink.ParentType.ToLower() == "ach")
            {
                // The link is looked up as given and, failing that, reversed. After a reverse
                // lookup, parentId and childId are swapped to match the stored row. For example,
                // request parent 1 and child 2 against stored row 2→1 gives parentId 2 and childId
                // 1 for the inheritance and suggestion calls.
                int childId = coreItemLink.ChildId;
                int parentId = coreItemLink.ParentId;

                var existingAchToAch = await Db.Set<CORAchToAch>()
                 .SingleOrDefaultAsync(l => l.ChildId == childId
                          && l.ParentId == parentId);

                if (existingAchToAch is null)
                {
                    existingAchToAch = await Db.Set<CORAchToAch>()
                     .SingleOrDefaultAsync(l => l.ParentId == childId
                              && l.ChildId == parentId);

                    parentId = coreItemLink.ChildId;
                    childId = coreItemLink.ParentId;
                }

                if (existingAchToAch is null)
                {
                    throw new ArgumentException($"Achievement link not found (parentId: {parentId}/childId :{childId}).", nameof(coreItemLink));
                }

                // Checked only after the row is known to exist, using the model's own orientation.
                // Both achievements must allow ach-to-ach linking.
                ValidateAchToAchPermissions(coreItemLink, "delete");

                Db.Set<CORAchToAch>().Remove(existingAchToAch);
                await Db.SaveChangesAsync();

                // Runs after the removal is saved, with the stored direction from the lookup
                // above.
                await Utility.Security.UnlinkAchToAchInheritanceUpdateAsync(parentId, childId);

                // Suggestions are regenerated for both achievements, since each has lost a
                // relative.
                Utility.Achievements.GenerateSuggestionsForAch(parentId);
                Utility.Achievements.GenerateSuggestionsForAch(childId);
            }
            // Delete ach2ind link.
            else if (coreItemLink.ChildType.ToLower() == "ach" && coreItemLink.ParentType.ToLower() == "ind"
                || coreItemLink.ChildType.ToLower() == "ind" && coreItemLink.ParentType.ToLower() == "ach")
            {
                // The achievement and individual can be on either side; the same picking as in
                // CreateAsync.
                int achId = coreItemLink.ChildType.ToLower() == "ach" ? coreItemLink.ChildId : coreItemLink.ParentId;
                int indId = coreItemLink.ChildType.ToLower() == "ind" ? coreItemLink.ChildId : coreItemLink.ParentId;

                // The pair is matched regardless of role, so only one row is removed when several
                // roles link the same pair. Role and the achievement's Status, ItemType and
                // Subject are loaded for use after removal.
                var existingAchToInd = await Db.Set<CORAchToInd>()
                    .Include(x => x.Role)
                    .Include(x => x.Ach).ThenInclude(x => x.Status)
                    .Include(x => x.Ach).ThenInclude(x => x.ItemType).ThenInclude(x => x.Subject)
                    .FirstOrDefaultAsync(l => l.AchId == achId && l.IndId == indId);

                if (existingAchToInd is null)
                {
                    throw new ArgumentException($"Individual to achievement link not found (ID:{achId}/{indId}).", nameof(coreItemLink));
                }

                // Checks if user is an admin.
                if (!acc.IsAdmin // Masquerade checks
                    ? acc.NonProxyAccount?.IsAdmin != true
                      && await Db.Set<CORAchToInd>()
                        .CountAsync(l => l.AchId == achId) == 1
                    : false)
                {
                    // Reached when the account is not an admin and its NonProxyAccount is not an
                    // admin either, where a null NonProxyAccount counts as not admin. The
                    // achievement must also have exactly one CORAchToInd row, the one being
                    // deleted. Admins take the false branch and may remove the last link.
                    throw new AttainException("Unlinking the only individual would render the achievement inaccessible.");
                }

                // Permission check: ind2acc
                var secToAch = await Utility.Security.GetSecuritySettingsAsync(achId, "ach");
                // The permission check follows the last-link rule, so a non-admin meets the
                // last-link message before the permission one.
                if (!secToAch.CanEditAchievement)
                {
                    Log.Warning($"Missing permission to delete Ind2Ach link: (IndId: {indId}, AchId: {achId}).");
                    throw new AttainException("Missing permission to unlink this individual.");
                }

                // The role mask and achievement are copied to locals from the included navigation
                // data before the row is removed.
                var roleMask = existingAchToInd.Role?.Mask;
                var ach = existingAchToInd.Ach;

                Db.Set<CORAchToInd>().Remove(existingAchToInd);
                await Db.SaveChangesAsync();

                // ToItemModel runs after the save, so the model is built after the link's removal
                // is in the database.
                coreItemLink.Parent = ach.ToItemModel(Db, false);

                // Check whether the account has a parent; used for the achievement visibility permissions.
                bool accHasParent = await Db.Set<CORIndToInd>().CountAsync(x => x.ChildId == acc.IndividualId) > 0;
                // The same inheritance lookup as in CreateAsync: individuals above the current
                // account's individual.
                var pendingAccAgreementIndividualParentIds = await Db.Set<CORIndToIndInheritance>()
                    .Where(x => x.Ind1Id == acc.IndividualId && x.Direction == Direction.Above)
                    .Select(x => x.Ind2Id)
                    .ToListAsync();

                Utility.Achievements.ProcessPendingAgreementFull(coreItemLink.Parent, pendingAccAgreementIndividualParentIds, acc.IndividualId, accHasParent, isAdmin);

                // Approval data is refreshed only when the removed row's role had the Owner mask.
                if (roleMask == Role.Owner)
                {
                    Utility.Achievements.SetAndSaveApprovalData(achId);
                }
            }
            // Delete ind2ind link.
            else if (coreItemLink.ChildType.ToLower() == "ind" && coreItemLink.ParentType.ToLower() == "ind")
            {
                // Either individual being editable is enough, the same rule as
                // EnsureCanEditIndToIndLinkAsync, but without the warning log.
                var childSec = await Utility.Security.GetSecuritySettingsAsync(coreItemLink.ChildId, "ind");
                var parentSec = await Utility.Security.GetSecuritySettingsAsync(coreItemLink.ParentId, "ind");

                // Permission check: ind2ind (either side can edit)
                if (!childSec.CanEditIndividual && !parentSec.CanEditIndividual)
                {
                    throw new AttainException("You don't have permission to unlink this individual.");
                }

                // Only the exact direction with RoleId 5 is matched; unlike ach-to-ach deletion,
                // no reverse lookup is tried.
                var existingIndToInd = await Db.Set<CORIndToInd>()
                    .SingleOrDefaultAsync(
                        l => l.ChildId == coreItemLink.ChildId
                        && l.ParentId == coreItemLink.ParentId
                        && l.RoleId == 5);

                if (existingIndToInd is null)
                {
                    throw new ArgumentException($"Individual link not found (ID:{coreItemLink.ParentId}/{coreItemLink.ChildId}).", nameof(coreItemLink));
                }

                // The row is removed and saved before inheritance is unlinked, so the inheritance
                // update runs after the row is gone.
                Db.Set<CORIndToInd>().Remove(existingIndToInd);
                await Db.SaveChangesAsync();

                // Remove inheritance and update peer view access.
                await Utility.Security.UnlinkIndToIndInheritanceUpdateAsync(coreItemLink.ParentId, coreItemLink.ChildId);

                // Both individuals are offered a peer view recalculation after the unlink.
                await Utility.Security.RecalcPeerViewAccessIfNeededAsync(coreItemLink.ChildId, forceRecalc: false);
                await Utility.Security.RecalcPeerViewAccessIfNeededAsync(coreItemLink.ParentId, forceRecalc: false);
            }
            // Delete ach2org link.
            else if (IsAchOrgPair(coreItemLink))
            {
                // Edit permission on the achievement is required; the organization side is not
                // checked.
                var (achId, orgId) = AchOrgIds(coreItemLink);
                var secToAch = await Utility.Security.GetSecuritySettingsAsync(achId, "ach");
                if (!secToAch.CanEditAchievement)
                {
                    Log.Warning($"Missing permission to delete Ach2Org link: (AchId: {achId}, OrgId: {orgId}).");
                    throw new AttainException("Missing permission to unlink this organization.");
                }

                // One row per pair is expected; a missing row throws ArgumentException.
                var existing = await Db.Set<CORAchToOrg>()
                    .SingleOrDefaultAsync(l => l.AchId == achId && l.OrgId == orgId);

                if (existing is null)
                {
                    throw new ArgumentException($"Achievement to organization link not found (ID:{achId}/{orgId}).", nameof(coreItemLink));
                }

                Db.Set<CORAchToOrg>().Remove(existing);
                await Db.SaveChangesAsync();
            }
            // Delete ind2org link.
            else if (IsIndOrgPair(coreItemLink))
            {
                // Edit permission on the individual is required; the organization side is not
                // checked.
                var (indId, orgId) = IndOrgIds(coreItemLink);
                var secToInd = await Utility.Security.GetSecuritySettingsAsync(indId, "ind");
                if (!secToInd.CanEditIndividual)
                {
                    Log.Warning($"Missing permission to delete Ind2Org link: (IndId: {indId}, OrgId: {orgId}).");
                    throw new AttainException("Missing permission to unlink this organization.");
                }

                // The row is removed directly; no follow-up updates run for org links.
                var existing = await Db.Set<CORIndToOrg>()
                    .SingleOrDefaultAsync(l => l.IndId == indId && l.OrgId == orgId);

                if (existing is null)
                {
                    throw new ArgumentException($"Individual to organization link not found (ID:{indId}/{orgId}).", nameof(coreItemLink));
                }

                Db.Set<CORIndToOrg>().Remove(existing);
                await Db.SaveChangesAsync();
            }

            // Only the ach-ind branch changes the model (Parent); the other branches return it as
            // received.
            return coreItemLink;
        }

        /// <summary>
        /// Rewrites an existing ach-ind, ind-ind or ach-ach link. OldParentId identifies the stored
        /// row when the parent changes or the direction flips. Loop checks and permission checks
        /// run before the row is modified, and hierarchy follow-ups run only when the structure
        /// changed. Org pairs match no branch and only get LinkTypeCharacter.
        /// </summary>
        [LogBefore("update link")]
        public async Task<CoreItemLinkModel> UpdateAsync(CoreItemLinkModel coreItemLink)
        {
            // The same correlation id is passed to the unlink and link inheritance updates of one
            // call so both share it.
            var correlationId = Utils.GenerateCidWithSpace();
            if (coreItemLink.ChildType != null && coreItemLink.ParentType == null)
            {
                // This should never happen in practice as it would mean that the user clicked on Edit then unselected the item then clicked 'Save'.
                // This would also occur is they clicked Edit, then used the X to remove the item.
                // This functionality is not working in the front end, but still mitigated here just in case.
                throw new AttainException("No item has been selected.");
            }

            // Updating ach2ind link.
            if (coreItemLink.ChildType.ToLower() == "ach" && coreItemLink.ParentType.ToLower() == "ind"
                || coreItemLink.ChildType.ToLower() == "ind" && coreItemLink.ParentType.ToLower() == "ach")
            {
                // The stored row is found by the old pair. When the achievement is the parent, a
                // nonzero OldParentId is used over ParentId. For example, child ind 4, parent ach
                // 12 and OldParentId 10 find the row for ach 10 and ind 4.
                int achId = coreItemLink.ChildType.ToLower() == "ach" ? coreItemLink.ChildId : coreItemLink.OldParentId != 0 ? coreItemLink.OldParentId : coreItemLink.ParentId;
                int indId = coreItemLink.ChildType.ToLower() == "ind" ? coreItemLink.ChildId : coreItemLink.OldParentId != 0 ? coreItemLink.OldParentId : coreItemLink.ParentId;

                var existingAchToInd = await Db.Set<CORAchToInd>()
                    .Include(x => x.Role)
                    .SingleOrDefaultAsync(l => l.AchId == achId && l.IndId == indId);

                if (existingAchToInd is null)
                {
                    throw new ArgumentException($"Individual to achievement link not found (ID:{achId}/{indId}).", nameof(coreItemLink));
                }

                // Permission check: ind2acc
                var secToAch = await Utility.Security.GetSecuritySettingsAsync(achId, "ach");
                // The permission is checked on the achievement used to find the stored row.
                if (!secToAch.CanEditAchievement)
                {
                    Log.Warning($"Missing permission to update Ind2Ach link: (IndId: {indId}, AchId: {achId}).");
                    throw new AttainException("Missing permission to update this link.");
                }

                bool primaryRole = IsPrimaryRole(coreItemLink);

                // Validate runs before any field is changed, with the primary flag from link types
                // 8 and 9.
                coreItemLink.Validate(primaryRole);

                var updatedAchToInd = Db.Set<CORAchToInd>().Update(existingAchToInd);
                // Only the individual side of the row is rewritten; AchId keeps the value found.
                // When the individual is the parent, this moves the row to the new ParentId.
                updatedAchToInd.Entity.IndId = coreItemLink.ChildType.ToLower() == "ind" ? coreItemLink.ChildId : coreItemLink.ParentId;
                updatedAchToInd.Entity.LinkTypeId = coreItemLink.LinkTypeId;
                // Effort and incentive are kept only for primary link types. For example,
                // LinkTypeId 8 keeps the supplied values, while LinkTypeId 3 sets all three to
                // null.
                updatedAchToInd.Entity.MinEffort = primaryRole ? coreItemLink.MinEffort : null;
                updatedAchToInd.Entity.MaxEffort = primaryRole ? coreItemLink.MaxEffort : null;
                updatedAchToInd.Entity.Incentive = primaryRole ? coreItemLink.Incentive : null;

                await Db.SaveChangesAsync();

                // Set approval data if changes were made.
                if (updatedAchToInd.Entity.Role.Mask == Role.Owner)
                {
                    Utility.Achievements.SetAndSaveApprovalData(achId);
                }
            }
            // Updating ind2ind link.
            else if (coreItemLink.ChildType.ToLower() == "ind" && coreItemLink.ParentType.ToLower() == "ind")
            {
                // Example of a direction flip: stored row parent 7, child 4, with the request
                // Parent 4, Child 7 and OldParentId 7. Then changingDirection is true. Example of
                // a transfer: stored row 7→4, with the request Parent 9, Child 4 and OldParentId
                // 7. Then transferringManager is true.
                bool changingDirection = coreItemLink.OldParentId == coreItemLink.ChildId;
                bool transferringManager = coreItemLink.OldParentId != 0 && coreItemLink.OldParentId != coreItemLink.ChildId;

                int currentChildId;
                int currentParentId;

                if (changingDirection)
                {
                    // The stored row runs from OldParentId to the new parent. It is passed to the
                    // loop check as updatingLink so that its old direction is not counted as a
                    // path back.
                    currentParentId = coreItemLink.OldParentId;
                    currentChildId = coreItemLink.ParentId;

                    // Validate that changing IND to IND link direction doesn't create a loop.
                    await RelationLoopExistsAsync<IndItemLinkedModel>(coreItemLink.ParentId, coreItemLink.ChildId, "ind", null, new Tuple<int, int>(currentParentId, currentChildId));

                    Log.Info("Changing IndToInd Direction " + currentParentId + "/" + currentChildId + ".");
                }
                else if (transferringManager)
                {
                    // The stored row keeps the child and the old parent. The new parent is
                    // loop-checked against the child with no row excluded.
                    currentParentId = coreItemLink.OldParentId;
                    currentChildId = coreItemLink.ChildId;

                    // Validate
                    await RelationLoopExistsAsync<IndItemLinkedModel>(coreItemLink.ParentId, coreItemLink.ChildId, "ind", null, null);

                    Log.Info("Transferring IndToInd " + currentParentId + "/" + currentChildId + " new parent " + coreItemLink.ParentId + ".");
                }
                else
                {
                    // No ids change, so in effect only LinkTypeId is updated.
                    currentParentId = coreItemLink.ParentId;
                    currentChildId = coreItemLink.ChildId;

                    // Validate
                    await RelationLoopExistsAsync<IndItemLinkedModel>(coreItemLink.ParentId, coreItemLink.ChildId, "ind", null, null);

                    Log.Info("Updating IndToInd " + currentParentId + "/" + currentChildId + ".");
                }

                // Permission check: ind2ind (either side can edit)
                await EnsureCanEditIndToIndLinkAsync(currentParentId, currentChildId);
                // Permission is required for the stored pair and, when ids change, also for the
                // new pair; either side of each pair may grant it.
                if (currentParentId != coreItemLink.ParentId || currentChildId != coreItemLink.ChildId)
                {
                    await EnsureCanEditIndToIndLinkAsync(coreItemLink.ParentId, coreItemLink.ChildId);
                }

                // A synchronous query for the stored RoleId 5 row in the direction worked out
                // above.
                var existingIndToInd = Db.Set<CORIndToInd>()
                    .SingleOrDefault(
                        l => l.ChildId == currentChildId
                            && l.ParentId == currentParentId
                            && l.RoleId == 5);

                // The message shows OldParentId and ParentId, not the current pair that was
                // searched for.
                if (existingIndToInd is null)
                {
                    throw new ArgumentException($"Individual to Individual link not found (ID:{coreItemLink.OldParentId}/{coreItemLink.ParentId}).", nameof(coreItemLink));
                }

                // The parent, child and link type are all overwritten; in the plain update case
                // the ids are written back unchanged.
                var updatedIndToInd = Db.Set<CORIndToInd>().Update(existingIndToInd);
                updatedIndToInd.Entity.ParentId = coreItemLink.ParentId;
                updatedIndToInd.Entity.ChildId = coreItemLink.ChildId;
                updatedIndToInd.Entity.LinkTypeId = coreItemLink.LinkTypeId;

                await Db.SaveChangesAsync();

                // Refresh individual suggestions lists if changes were made.
                if (changingDirection || transferringManager)
                {
                    // Runs only when the structure changed. Inheritance is removed for the old
                    // pair and added for the new one under one correlation id. Peer view is then
                    // offered for the old parent, new child and new parent; on a direction flip
                    // the old parent and new child are the same individual.
                    await Utility.Security.UnlinkIndToIndInheritanceUpdateAsync(currentParentId, currentChildId, correlationId);
                    await Utility.Security.LinkIndToIndInheritanceUpdateAsync(coreItemLink.ParentId, coreItemLink.ChildId, correlationId);
                    await Utility.Security.RecalcPeerViewAccessIfNeededAsync(currentParentId, forceRecalc: false);
                    await Utility.Security.RecalcPeerViewAccessIfNeededAsync(coreItemLink.ChildId, forceRecalc: false);
                    await Utility.Security.RecalcPeerViewAccessIfNeededAsync(coreItemLink.ParentId, forceRecalc: false);
                }
            }
            // Update ach2ach link.
            else if (coreItemLink.ChildType.ToLower() == "ach" && coreItemLink.ParentType.ToLower() == "ach")
            {
                // True only when the stored row is the reverse of the requested one (OldParentId
                // equals ChildId). Any other OldParentId is ignored, and the row is looked up as
                // ParentId to ChildId.
                bool transferringManager = coreItemLink.OldParentId == coreItemLink.ChildId;

                int currentChildId;
                int currentParentId;

                if (transferringManager)
                {
                    // The stored row runs from the old parent to the new parent. It is excluded
                    // from the loop walk so the reversal itself is not seen as a cycle.
                    currentParentId = coreItemLink.OldParentId;
                    currentChildId = coreItemLink.ParentId;

                    // Validate that changing ACH to ACH link direction doesn't create a loop.
                    await RelationLoopExistsAsync<AchItemLinkedModel>(coreItemLink.ParentId, coreItemLink.ChildId, "ach", null, new Tuple<int, int>(currentParentId, currentChildId));

                    Log.Info("Changing AchToAch Direction " + currentParentId + "/" + currentChildId + ".");
                }
                else
                {
                    // Without a reversal, the loop check and the lookup use the requested pair as
                    // it stands.
                    currentParentId = coreItemLink.ParentId;
                    currentChildId = coreItemLink.ChildId;

                    // Validate
                    await RelationLoopExistsAsync<AchItemLinkedModel>(coreItemLink.ParentId, coreItemLink.ChildId, "ach", null, null);

                    Log.Info("Updating AchToAch " + currentParentId + "/" + currentChildId + ".");
                }

                // The lookup and loop check come before the permission check, so a missing link or
                // a loop is reported first.
                var existingAchToAch = await Db.Set<CORAchToAch>()
                    .SingleOrDefaultAsync(l => l.ChildId == currentChildId
                            && l.ParentId == currentParentId);

                if (existingAchToAch is null)
                {
                    throw new ArgumentException($"Achievement to Achievement link not found (ID:{currentParentId}/{currentChildId}).", nameof(coreItemLink));
                }

                // Both achievements in the requested orientation must allow ach-to-ach linking;
                // the message reads "update".
                ValidateAchToAchPermissions(coreItemLink, "update");

                // All three fields are overwritten, so a reversed row now stores the new
                // direction.
                var updatedAchToAch = Db.Set<CORAchToAch>().Update(existingAchToAch);
                updatedAchToAch.Entity.ParentId = coreItemLink.ParentId;
                updatedAchToAch.Entity.ChildId = coreItemLink.ChildId;
                updatedAchToAch.Entity.LinkTypeId = coreItemLink.LinkTypeId;

                await Db.SaveChangesAsync();

                // Refresh achievement suggestions lists if changes were made.
                if (transferringManager)
                {
                    // Only a reversal rewrites inheritance and suggestions; a plain update of the
                    // link type leaves them as they are.
                    await Utility.Security.UnlinkAchToAchInheritanceUpdateAsync(currentParentId, currentChildId, correlationId);
                    await Utility.Security.LinkAchToAchInheritanceUpdateAsync(coreItemLink.ParentId, coreItemLink.ChildId, correlationId);
                    Utility.Achievements.GenerateSuggestionsForAch(coreItemLink.ParentId);
                    Utility.Achievements.GenerateSuggestionsForAch(coreItemLink.ChildId);
                }
            }

            coreItemLink.LinkTypeCharacter = LinkTypeIdToCharacter(coreItemLink.LinkTypeId);
            return coreItemLink;
        }

        /// <summary>
        /// Special function for creating an achievement to achievement link. This is seperate from the CreateAsync method
        /// because the admin bulk loader function needs to be able to create achievement links without inheritance or suggestions.
        /// </summary>
        public async Task CreateAchToAchLink(CoreItemLinkModel coreItemLink, bool bulkLoad = false, bool generateSuggestions = true)
        {
            // CreateAsync calls this with the defaults. The loop check runs before the duplicate
            // test, and the write uses the synchronous SaveChanges.
            var correlationId = Utils.GenerateCidWithSpace();
            // Fully specified mode: throws when a path from the child already reaches the parent.
            await RelationLoopExistsAsync<AchItemLinkedModel>(coreItemLink.ParentId, coreItemLink.ChildId, "ach", null, null);

            // Only the exact direction counts as a duplicate. A reversed existing row is stopped
            // by the loop check above: with row 2→1, linking 1 over 2 finds 1 below 2.
            var existingAchToAch = Db.Set<CORAchToAch>()
                .SingleOrDefault(l => l.ChildId == coreItemLink.ChildId
                        && l.ParentId == coreItemLink.ParentId);


            if (existingAchToAch is not null)
            {
                Log.Warning($"Attempt to create a CORAchToAch link that already exists (ID:{existingAchToAch.Id}).");
            }
            else
            {
                var insertedAchToAch = Db.Set<CORAchToAch>().Add(new CORAchToAch
                {
                    ChildId = coreItemLink.ChildId,
                    ParentId = coreItemLink.ParentId,
                    LinkTypeId = coreItemLink.LinkTypeId
                });
                // Saved before the inheritance update so it works from the stored row.
                Db.SaveChanges();

                // If the bulk loader is running then skip inheritance updates as security is bypassed anyway.
                if (!bulkLoad)
                {
                    // With bulkLoad, no inheritance rows are created for the new link.
                    await Utility.Security.LinkAchToAchInheritanceUpdateAsync(insertedAchToAch.Entity.ParentId, insertedAchToAch.Entity.ChildId);
                }

                if (generateSuggestions)
                {
                    // Suggestions are regenerated for both achievements unless the caller turns
                    // this off.
                    Utility.Achievements.GenerateSuggestionsForAch(insertedAchToAch.Entity.ParentId);
                    Utility.Achievements.GenerateSuggestionsForAch(insertedAchToAch.Entity.ChildId);
                }
            }
        }

        /// <summary>
        /// Finds a stored link for a pair in either orientation and maps it to a CoreItemLinkModel,
        /// or returns null. ParentType is compared exactly, so only lower-case "ach" and "ind" are
        /// handled, and any other value returns null.
        /// </summary>
        [LogBefore("get a core item link")]
        public async Task<CoreItemLinkModel> GetAsync(CoreItemLinkModel coreItemLink)
        {
            CoreItemLinkModel result = null;

            if (coreItemLink.ParentType == "ach")
            {
                // SingleOrDefault expects at most one ach-to-ach row per direction; the reverse
                // direction is tried only when the given one is missing.
                var achToAchResult = await Db.Set<CORAchToAch>().SingleOrDefaultAsync(lnk => lnk.ChildId == coreItemLink.ChildId && lnk.ParentId == coreItemLink.ParentId);
                if (achToAchResult == null)
                {
                    achToAchResult = await Db.Set<CORAchToAch>()
                        .SingleOrDefaultAsync(lnk => lnk.ParentId == coreItemLink.ChildId && lnk.ChildId == coreItemLink.ParentId);
                }

                if (achToAchResult != null)
                {
                    result = achToAchResult.ToCoreItemLinkModel();
                }
            }
            else if (coreItemLink.ParentType == "ind")
            {
                // With ParentType "ind", the child id is tried as the individual and the parent id
                // as the achievement first, then the reverse. FirstOrDefault takes any role row
                // for the pair.
                var achToIndResult = await Db.Set<CORAchToInd>().FirstOrDefaultAsync(lnk => lnk.IndId == coreItemLink.ChildId && lnk.AchId == coreItemLink.ParentId);

                if (achToIndResult == null)
                {
                    achToIndResult = await Db.Set<CORAchToInd>().FirstOrDefaultAsync(lnk => lnk.IndId == coreItemLink.ParentId && lnk.AchId == coreItemLink.ChildId);
                }

                if (achToIndResult != null)
                {
                    result = achToIndResult.ToCoreItemLinkModel();
                }
            }

            // Null when ParentType is neither value or no row is found in either orientation.
            return result;
        }

        /// <summary>
        /// The work runs synchronously on the calling thread, and an already completed task is
        /// returned.
        /// </summary>
        public Task<CoreItemLinkModel> GetAchievementLinkingDataAsync(int parentId, string parentType, int childId, string childType)
           => Task.FromResult(GetAchievementLinkingData(parentId, parentType, childId, childType));

        /// <summary>
        /// Builds the editing data for an existing or prospective link. Only ach over ach and ach
        /// over ind are handled, with exact lower-case types. Both items are expected to exist; the
        /// link row may be absent. A missing link row gives LinkTypeId 0 and null effort and
        /// incentive.
        /// </summary>
        [LogBefore("get achievement linking data")]
        private CoreItemLinkModel GetAchievementLinkingData(int parentId, string parentType, int childId, string childType)
        {
            // Ach2Ach link
            if (parentType == "ach" && childType == "ach")
            {
                // Status and ItemType are included for ToItemModel below.
                var parentAch = Db.Set<CORAch>()
                                  .Include(x => x.Status)
                                  .Include(x => x.ItemType)
                                  .FirstOrDefault(x => x.Id == parentId);

                var childAch = Db.Set<CORAch>()
                                 .Include(x => x.Status)
                                 .Include(x => x.ItemType)
                                 .FirstOrDefault(x => x.Id == childId);

                // Only the given direction is searched, unlike GetAsync.
                var achToAch = Db.Set<CORAchToAch>()
                                 .FirstOrDefault(x => x.ParentId == parentId && x.ChildId == childId);

                return new CoreItemLinkModel
                {
                    ParentId = parentAch.Id,
                    ParentType = parentType,
                    Parent = parentAch.ToItemModel(Db, false),
                    ChildId = childAch.Id,
                    ChildType = childType,
                    Child = childAch.ToItemModel(Db, false),
                    LinkTypeId = achToAch?.LinkTypeId ?? 0
                };
            }

            // Ach2Ind link
            if (parentType == "ach" && childType == "ind")
            {
                var parentAch = Db.Set<CORAch>()
                                  .Include(x => x.Status)
                                  .Include(x => x.ItemType)
                                  .FirstOrDefault(x => x.Id == parentId);

                // Accounts are included along with Status and ItemType for the individual's
                // ToItemModel.
                var childInd = Db.Set<CORInd>()
                                 .Include(x => x.Status)
                                 .Include(x => x.ItemType)
                                 .Include(x => x.Accounts)
                                 .FirstOrDefault(x => x.Id == childId);

                // FirstOrDefault takes any role row for the pair, so with several rows the values
                // come from one of them.
                var achToInd = Db.Set<CORAchToInd>()
                                 .FirstOrDefault(x => x.AchId == parentId && x.IndId == childId);

                return new CoreItemLinkModel
                {
                    ParentId = parentAch.Id,
                    ParentType = parentType,
                    Parent = parentAch.ToItemModel(Db, false),
                    ChildId = childInd.Id,
                    ChildType = childType,
                    Child = childInd.ToItemModel(false),
                    LinkTypeId = achToInd?.LinkTypeId ?? 0,
                    MinEffort = achToInd?.MinEffort ?? null,
                    MaxEffort = achToInd?.MaxEffort ?? null,
                    Incentive = achToInd?.Incentive ?? null
                };
            }

            // Every other type combination, including ind over ach, ends here.
            throw new AttainException("Wrong linking types. Please contact the administrator");
        }

        /// <summary>
        /// Loads both items' security settings synchronously, using lower-cased types, and requires
        /// CanLinkAchToAch on both. When it fails, it logs both flags and then throws or returns
        /// false. The action text goes into the message, so "delete" gives "Missing permission to
        /// delete this link."
        /// </summary>
        public bool ValidateAchToAchPermissions(CoreItemLinkModel coreItemLink, string action, bool throwException = true)
        {
            SecuritySettingsModel childSec = Utility.Security.GetSecuritySettings(coreItemLink.ChildId, coreItemLink.ChildType.ToLower());
            SecuritySettingsModel parentSec = Utility.Security.GetSecuritySettings(coreItemLink.ParentId, coreItemLink.ParentType.ToLower());

            // Permission check: ach2ach (both sides must allow linking)
            if (!parentSec.CanLinkAchToAch || !childSec.CanLinkAchToAch)
            {
                Log.Warning($"Missing permission to do {action} acion on Ach2Ach link: (parentId: {coreItemLink.ParentId}, childId: {coreItemLink.ChildId}). " +
                             $"ParentSecurity CanLinkAchToAch {parentSec.CanLinkAchToAch.ToString()}. " +
                             $"ChildSecurity CanLinkAchToAch {childSec.CanLinkAchToAch.ToString()}.");

                if (throwException)
                {
                    throw new AttainException("Missing permission to " + action + " this link.");
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Only link types 8 and 9 count as primary; a null model counts as not primary.
        /// </summary>
        private bool IsPrimaryRole(CoreItemLinkModel linkType)
            => linkType != null ? linkType.LinkTypeId == 8 || linkType.LinkTypeId == 9 : false;

        /// <summary>
        /// Link type 14 maps to role 8, 7 to role 7, and every other id, including 0, to role 3.
        /// </summary>
        internal int LinkTypeIdToRoleId(int linkTypeId)
        {
            switch (linkTypeId)
            {
                case 14:
                    return 8;
                case 7:
                    return 7;
                default:
                    return 3;
            }
        }

        /// <summary>
        /// The values are HTML numeric character references, so they show as symbols only where
        /// rendered as HTML. Link type 0 gives an empty string, 2 to 4 each get their own symbol,
        /// and every other id gets the default.
        /// </summary>
        private string LinkTypeIdToCharacter(int linkTypeId)
        {
            switch (linkTypeId)
            {
                case 0:
                    return string.Empty;
                case 2:
                    return "&#9673;"; // ◉
                case 3:
                    return "&#9675;"; // ○
                case 4:
                    return "&#8710;"; // ∆
                default:
                    return "&#9679;"; // ●
            }
        }
    }
}
