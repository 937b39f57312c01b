/*
 * Fills parts of an individual's profile model, one section per helper: default layout and
 * identity-link settings, account and edit lock reason, linked achievements, manager and
 * direct-report links, hyperlinks, attachments and bonuses, plus the nested layout mode options.
 * Each helper takes the IndModel, writes its section onto it and returns the string from
 * Utils.WithInternalLogs. After each step it appends a labelled millisecond timing and restarts
 * the inner stopwatch, so every entry times only its own step. The helpers share the Db context
 * and the stopwatch passed by reference, and the linked sections read indModel.Id, so it must be
 * set before they run.
 */
#nullable disable

using IndLink = (string LinkSide, string LinkTitle, int LinkTypeId, int IndId, Attain.Storage.Entities.CORInd Ind);

using System.Collections.Generic;
using System.Diagnostics;
using Attain.Contract;
using Attain.Core.Contract;
using Attain.Core.Contract.Misc;
using Attain.Core.Contract.Utility;
using Attain.Contract.Models;
using Attain.Contract.Enums;
using Attain.Storage.Entities;
using Attain.Storage.Contract;
using Attain.Contract.Models.Time;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.EntityFrameworkCore;
namespace Attain.Core.Utility;

public partial class IndividualsUtilityService: UtilityService, IIndividualsUtilityService {
    
    string TryGetDefaultSettings(IndModel indModel, ref Stopwatch? sw) => Utils.WithInternalLogs(ref sw, (swInternal, internalLogs) => {
        if (Db.Set<REFFavorite>().FirstOrDefault(f => f.Default == true && f.Category.Equals("Achievements")) == null) {
            Db.Set<REFFavorite>().OrderBy(x => x.Order).FirstOrDefault(f => f.Category.Equals("Achievements"));
        }
        internalLogs += $"GetInd[AchFav]: {swInternal.ElapsedMilliseconds} ms; ";
        swInternal.Restart();
        var licAi = Db.Set<REFLicense>().FirstOrDefault(l => l.InternalRef == "20");    if (licAi is not null) licAi.ToItemModel(Db);
        internalLogs += $"GetInd[License]: {swInternal.ElapsedMilliseconds} ms; ";
        swInternal.Restart();
        // First finds a match because the fixed list from GetNestedLayoutModes contains this id;
        // the resulting nested title is "L1 Items (No Forced) (Default)", and Id 0 marks both
        // layouts as the default choice rather than a stored mode.
        var defaultNestedLayout = GetNestedLayoutModes().First(x => x.InternalId == "nested*l1-items-no-forced");
        var nestedDefaultLayout = new ModeModel { Id = 0, Title = defaultNestedLayout.Title + " (Default)" };
        var rgraphDefaultLayout = new ModeModel { Id = 0, Title = "Default" };
        // True only when both the SingleSignOn and UseAdfs settings are on (a missing
        // Authentication section counts as off) and at least one active ADFS authenticator row
        // exists.
        indModel.CanLinkIdentities = (AttainSettings.Authentication?.SingleSignOn ?? false) && (AttainSettings.Authentication?.UseAdfs ?? false) && Db.Set<AccountAuthenticator>().Count(x => x.Active && x.Authentication == AccountAuthenticatorTypeRef.Adfs) > 0;
        indModel.NestedLayoutMode = nestedDefaultLayout;
        indModel.RgraphLayoutMode = rgraphDefaultLayout;
        internalLogs += $"GetInd[DefaultSettings]: {swInternal.ElapsedMilliseconds} ms; ";
    });

    string TryGetLinkedAccount(IndModel indModel, CORInd ind, ref Stopwatch? sw) => Utils.WithInternalLogs(ref sw, (swInternal, internalLogs) => {
        if (ind!.Account is not null) indModel.Account = new(ind.Account);
        internalLogs += $"GetInd[Account]: {swInternal.ElapsedMilliseconds} ms; ";
        swInternal.Restart();
        // Invalidates the current user's account context, when there is a current id, before
        // AccountContext.Current is read on the next line.
        if (Account.GetMyId() is var me && me != null) {
              Account.InvalidateAccountContext((int)me);
        }
        var accContext = AccountContext.Current;
        string lockReason = "";
        // Lockreason gets the reason text only when editing is refused; the role check below may
        // overwrite it.
        if (!Account.CanI_EditR(ind, out lockReason)) indModel.Lockreason = lockReason;
        string specialRoleTitle;
        // Falls back to 0 when the individual has no AccountId.
        var accId = ind?.AccountId ?? 0;
        // The out title is reused in the lock message below when one of the listed special roles
        // matches.
        var userHasRole = Role.UserHasRole(Db, accId, new int[] {	7, 8, 9, // Administrator
                                                                    18, 	// Delegator
                                                                    19, 	// Data Steward
                                                                    20, 	// Analyst
                                                                    21, 	// Executive
                                                                    22, 	// Support Specialist
                                                                }, out specialRoleTitle);
        // If the viewed account holds one of these roles and is within the current user's
        // delegations, the lock reason is replaced with the role-based message;
        // me.GetValueOrDefault() passes 0 when there is no current id.
        if (userHasRole && Account.IsInMyDelegations(accId, me.GetValueOrDefault(), out string theirDelegations)) {
            indModel.Lockreason = $"{specialRoleTitle} users cannot edit their own roles";
        }
        indModel.SsoIdentity = Role.GetSsoIdentity(Db, ind!.AccountId, ind.Email);
        internalLogs += $"GetInd[LockReason]: {swInternal.ElapsedMilliseconds} ms; ";
    });

    string TryGetLinkedAchievements(IndModel indModel, ref Stopwatch? sw) => Utils.WithInternalLogs(ref sw, (swInternal, internalLogs) => {
        int id = indModel.Id;
        var rangePoints = Utility.Filters.GetRangePoints(true);
        // Link rows are loaded into memory once, so each achievement below can be matched to its
        // own row for link type, effort and incentive.
        List<CORAchToInd> achLinks = Db.Set<CORAchToInd>().Where(x => x.IndId == id).ToList();
        int[]? achLinksIds = achLinks.Select(x => x.AchId).ToArray();
        // With no linked achievements, AchLinks is left untouched and only the final timing is
        // logged.
        if (achLinksIds.Count() > 0) {
            List<REFLinkType> achLinkTypes = Db.Set<REFLinkType>().ToList();
            internalLogs += $"GetInd[achLinksIds]: {swInternal.ElapsedMilliseconds} ms; ";
            swInternal.Restart();
            // The filter spans DateTime.MinValue to MaxValue and includes inactive individuals, so
            // only the linked ids, the deletion flag, statuses and range points narrow the result.
            FilterModel achFilter = new () {
                Statuses = Utility.Filters.GetCachedStatuses(),
                RangePoints = rangePoints,
                Deleted = false,
                StartDate = DateTime.MinValue,
                EndDate = DateTime.MaxValue,
                InactiveIndividuals = true,
                LinkedAchievementsIds = achLinksIds
            };
            var acc = AccountContext.Current;
            var achModels = Utility.Security.AchListQuery(out var achCount, achFilter).ToList().Select(a => a.ToItemModel(Db, acc)).ToList();
            internalLogs += $"GetInd[achModels]: {swInternal.ElapsedMilliseconds} ms; ";
            swInternal.Restart();
            // The projection is deferred until the ToList below; First throws
            // InvalidOperationException if a returned achievement has no matching link row or its
            // LinkTypeId has no REFLinkType, and with several rows for one achievement only the
            // first is used.
            var achLinksModels = achModels.Select<AchItemModel, AchItemLinkedModel>(x => {
                var model = new AchItemLinkedToIndModel(x);
                var link = achLinks.First(z => z.AchId == x.Id);
                var linkType = achLinkTypes.First(z => z.Id == link.LinkTypeId);
                model.LinkTypeId = link.LinkTypeId;
                model.LinkType = linkType.Title;
                model.LinkSide = "child";
                model.MinEffort = link.MinEffort;
                model.MaxEffort = link.MaxEffort;
                // HasEffort is true only when both bounds are set; for example, MinEffort 2 with
                // MaxEffort null gives false.
                model.HasEffort = link.MinEffort != null && link.MaxEffort != null;
                model.Incentive = link.Incentive;
                return model;
            });
            internalLogs += $"GetInd[achLinksModels]: {swInternal.ElapsedMilliseconds} ms; ";
            swInternal.Restart();
            // Every link built above has LinkSide "child", so the order is effectively by status
            // Order, then latest EndDate first.
            indModel.AchLinks = achLinksModels.OrderByDescending(x => x.LinkSide).ThenBy(x => x.Status.Order).ThenByDescending(x => x.EndDate).ToList();
        }
        internalLogs += $"GetInd[AchLinks]: {swInternal.ElapsedMilliseconds} ms; ";
    });

    string TryGetLinkedIndividuals(IndModel indModel, ref Stopwatch? sw) => Utils.WithInternalLogs(ref sw, (swInternal, internalLogs) => {
        int id = indModel.Id;
        var rangePoints = Utility.Filters.GetRangePoints(true);
        // Rows where this individual is the parent make the other person a "child" (Direct
        // Report); the query is materialised with ToList before projecting into tuples.
        var indLinks1 = Db.Set<CORIndToInd>()
                                .Where(x => x.ParentId == id)
                                .ToList()
                                .Select<CORIndToInd, IndLink>(x => ("child", "Direct Report", x.LinkTypeId, x.ChildId, x.Child));
        var indLinks2 = Db.Set<CORIndToInd>()
                                .Where(x => x.ChildId == id)
                                .ToList()
                                .Select<CORIndToInd, IndLink>(x => ("parent", "Manager", x.LinkTypeId, x.ParentId, x.Parent));

        // Union drops tuples that are equal in all five fields; child links come first, which
        // matters for the First lookup below.
        var indLinks = indLinks1.Union(indLinks2);
        var indLinksIds = indLinks.Select(x => x.IndId).ToArray();
        // With no links in either direction, IndLinks is left unset.
        if (indLinksIds.Length > 0)
        {
            List<REFLinkType> indLinkTypes = Db.Set<REFLinkType>().ToList();
            internalLogs += $"GetInd[indLinksIds]: {swInternal.ElapsedMilliseconds} ms; ";
            swInternal.Restart();
            var statuses = Utility.Filters.GetCachedStatuses();
            FilterModel indFilter = new() {
                Statuses = Utility.Filters.GetCachedStatuses().Where(x => x.SubjectTitle == "Individual").ToList(),
                RangePoints = rangePoints,
                LinkedIndividualsIds = indLinksIds
            };
            var indModels = Utility.Security.IndListQuery(out var indCount, indFilter).ToList().Select(i => i.ToItemModel(Db)).ToList();
            internalLogs += $"GetInd[indModels]: {swInternal.ElapsedMilliseconds} ms; ";
            swInternal.Restart();
            // indLinks is a deferred Union, so each First re-enumerates it; for someone who is
            // both manager and report of this individual, the child-side link is found first.
            var indLinksModels = indModels.Select(x => {
                var model = new IndItemLinkedModel(x);
                var link = indLinks.First(z => z.IndId == x.Id);
                var linkType = indLinkTypes.First(z => z.Id == link.LinkTypeId);
                model.LinkTypeId = link.LinkTypeId;
                // The title depends on the link's side: a child link uses LinkedTitle1 and a
                // parent link uses LinkedTitle2.
                model.LinkType = link.LinkSide == "child" ? linkType.LinkedTitle1 : linkType.LinkedTitle2;
                model.LinkSide = link.LinkSide;
                return model;
            });
            internalLogs += $"GetInd[indLinksModels]: {swInternal.ElapsedMilliseconds} ms; ";
            swInternal.Restart();
            indModel.IndLinks = indLinksModels.OrderBy(x => x.LastName).ThenBy(x => x.FirstName).ToList();
        }
        internalLogs += $"GetInd[IndLinks]: {swInternal.ElapsedMilliseconds} ms; ";
    });

    string TryGetIndividualHyperlinks(IndModel indModel, ref Stopwatch? sw) => Utils.WithInternalLogs(ref sw, (swInternal, internalLogs) => {
        int id = indModel.Id;
        // The Attachment navigation is included because the mapping below reads it; only
        // Hyperlink-type rows are kept here, while attachments and reports are handled by
        // TryGetIndividualAttachments.
        var indLinks = Db.Set<CORIndToAttachment>().Where(x => x.IndId == id && x.Attachment.TypeRef == AttachmentTypeRef.Hyperlink).Include(x => x.Attachment).ToList();
        // The callback lets the mapper turn a modifier's account id into an individual's name via
        // Db.GetIndNameByAccId.
        indModel.Hyperlinks = indLinks.Select(l => l.Attachment.ToHyperlinkItemModel(modifiedBy => Db.GetIndNameByAccId(modifiedBy))).ToList();
        internalLogs += $"GetInd[Hyperlinks]: {swInternal.ElapsedMilliseconds} ms; ";
    });

    string TryGetIndividualAttachments(IndModel indModel, ref Stopwatch? sw) => Utils.WithInternalLogs(ref sw, (swInternal, internalLogs) => {
        int id = indModel.Id;
        // Both Attachment and Report types are kept; hyperlinks are excluded.
        var indLinks = Db.Set<CORIndToAttachment>().Where(x => x.IndId == id && (x.Attachment.TypeRef == AttachmentTypeRef.Attachment || x.Attachment.TypeRef == AttachmentTypeRef.Report)).Include(x => x.Attachment).ToList();
        indModel.Attachments = indLinks.Select(x => x.ToAttachmentItemModel(modifiedBy => Db.GetIndNameByAccId(modifiedBy))).ToList();
        internalLogs += $"GetInd[Attachments]: {swInternal.ElapsedMilliseconds} ms; ";
    });

    string TryGetBonuses(IndModel indModel, ref Stopwatch? sw) => Utils.WithInternalLogs(ref sw, (swInternal, internalLogs) => {
        // Bonuses is always replaced by a one-item list holding GetBonus(1).
        indModel.Bonuses = new List<BonusItemModel> { GetBonus(1) };
        internalLogs += $"GetInd[Bonus]: {swInternal.ElapsedMilliseconds} ms; ";
    });

    /// <summary>
    /// A new list is built on each call, so callers that change the returned modes do not alter
    /// later results; mode 4 is the one flagged Default.
    /// </summary>
    public ICollection<ModeModel> GetNestedLayoutModes() => new List<ModeModel>()
    {
        new () { Id = 2, Title = "L1 Items", InternalId = "nested*l1-items", Active = true, Default = false },
        new () { Id = 4, Title = "L1 Items (No Forced)", InternalId = "nested*l1-items-no-forced", Active = true, Default = true }
    };

    public ModeModel GetNestedLayoutMode(int accountId) {
        var modes = GetNestedLayoutModes();
		// Reads the account's stored layout setting, which is null when the account has none.
		var accValue = Db.Set<AccountSetting>().Where(s => s.AccountId == accountId && s.InternalRef == "nested*layout-mode").Select(s => s.Value).FirstOrDefault();
		// A missing or unknown value matches no mode; for example, "nested*l1-items" gives mode 2,
		// while no setting falls back below to mode 4.
		var layoutMode = modes.FirstOrDefault(x => x.InternalId == accValue);
        layoutMode ??= modes.First(x => x.InternalId == "nested*l1-items-no-forced");
        return layoutMode;
    }
}
