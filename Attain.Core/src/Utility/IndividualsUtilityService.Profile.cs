/*
 * Builds the data for an individual's profile model and supplies the layout display modes. Each
 * TryGet method runs its work inside Utils.WithInternalLogs, which passes it an inner stopwatch
 * and a log string. Each step appends a labelled elapsed time and restarts that stopwatch, so
 * every entry times only its own step. The methods fill separate parts of the same IndModel:
 * default settings, the linked login account, linked achievements and individuals, attachments and
 * a bonus entry. The linked-achievement and linked-individual steps read indModel.Id, so that id
 * must be set before they run. The layout mode lists are rebuilt on every call, and each account's
 * chosen mode comes from its AccountSetting rows.
 */
using Attain.Contract;
using Attain.Contract.Dtos;
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Misc;
using Attain.Core.Contract.Utility;
using Attain.Module.Sources.Contract;
using Attain.Module.Sources.Contract.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Transactions;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Attain.Storage.Entities;

namespace Attain.Core.Utility
{
    public partial class IndividualsUtilityService : UtilityService, IIndividualsUtilityService
    {
        #region TryGet methods

        string TryGetDefaultSettings(IndModel indModel, ref Stopwatch sw)
        {
            return Utils.WithInternalLogs(ref sw, (swInternal, internalLogs) =>
            {
                // Prefers the Achievements favorite that is flagged Default. If none is flagged,
                // the next line takes the Achievements favorite with the lowest Order. If the
                // category has no rows, defFav stays null.
                var defFav = Db.Set<REFFavorite>().FirstOrDefault(f => f.Default == true && f.Category.Equals("Achievements"));
                if (defFav == null)
                    defFav = Db.Set<REFFavorite>().OrderBy(x => x.Order).FirstOrDefault(f => f.Category.Equals("Achievements"));

                internalLogs += $"GetInd[AchFav]: {swInternal.ElapsedMilliseconds} ms; ";
                swInternal.Restart();

                var defaultLicense = Db.Set<REFLicense>().FirstOrDefault(l => l.InternalRef == "20");
                if (defaultLicense != null)
                    defaultLicense.ToItemModel(Db);

                internalLogs += $"GetInd[License]: {swInternal.ElapsedMilliseconds} ms; ";
                swInternal.Restart();

                // First cannot throw here, because GetNestedLayoutModes always contains this
                // InternalId. The default entry's title becomes "L1 Items (No Forced) (Default)".
                // Id 0 is not used by any entry in either mode list.
                var nestedMode = GetNestedLayoutModes().First(x => x.InternalId == "nested*l1-items-no-forced");
                var nestedModeDef = new ModeModel() { Id = 0, Title = nestedMode.Title + " (Default)" };
                var rgraphModeDef = new ModeModel() { Id = 0, Title = "Default" };

                //Def Settings
                var linkIdentities = (AttainSettings.Authentication?.SingleSignOn ?? false) &&
                                 (AttainSettings.Authentication?.UseAdfs ?? false) &&
                                 Db.Set<AccountAuthenticator>().Count(x => x.Active == true && x.Authentication == AuthType.ADFS) > 0;
                // This is true only when single sign-on and ADFS are both enabled and at least one
                // active ADFS authenticator exists. A missing Authentication section counts as
                // disabled.
                indModel.CanLinkIdentities = linkIdentities;
                indModel.NestedLayoutMode = nestedModeDef;
                indModel.RgraphLayoutMode = rgraphModeDef;

                internalLogs += $"GetInd[DefaultSettings]: {swInternal.ElapsedMilliseconds} ms; ";
            });
        }

        string TryGetLinkedAccount(IndModel indModel, CORInd ind, ref Stopwatch sw)
        {
            return Utils.WithInternalLogs(ref sw, (swInternal, internalLogs) =>
            {
                // The linked account is the one whose IndId is this individual; with none, the
                // model keeps its empty LinkedAccount.
                var account = Db.Set<CORAccount>().FirstOrDefault(x => x.IndId == ind.Id);
                if (account != null)
                {
                    indModel.HasLinkedAccount = true;
                    indModel.LinkedAccount = new AccountModel
                    {
                        AccId = account.Id,
                        AccName = account.Login,
                        IndividualId = ind.Id,
                        Active = account.Active,
                        RoleId = account.RoleId,
                        PasswordTemporary = account.PasswordTemporary,
                        IgnoreEtl = account.IgnoreEtl,
                        ManualLockTime = account.ManualLockTime,
                        LiveDate = account.LiveDate,
                        LiveDateRequiresApproval = account.LiveDateRequiresApproval,
                        Licenses = Db.Set<CORAccountToLicense>().Where(l => l.AccountId == account.Id).Include(l => l.License).ToList().Select(l => l.License.ToItemModel(Db)).ToList()
                    };
                }
#if false // another version (Account, AccountPresetGroups, REFPresetGroup, REFGroup, AccountRole and IndModel.Account exist nowhere): the account is mapped above onto IndItemModel.LinkedAccount
                // Preset groups are loaded eagerly with the account, so the checks below need no
                // further queries. When no account is linked to the individual, indModel.Account
                // is left unset.
                var account = Db.Account.Include(a => a.AccountPresetGroups).ThenInclude(x => x.PresetGroup).FirstOrDefault(x => x.IndId == ind.Id);
                if (account != null)
                {
                    // An administrator with no assigned preset groups gets every preset group.
                    // Anyone else gets only their assigned groups. A non-administrator with no
                    // assignments gets an empty list and so no preset achievements.
                    var presetGroups = account.AccountPresetGroups.Count == 0 &&
                                       account.Role == Contract.Repository.AccountRole.Administrator
                        ? Db.REFPresetGroup.ToList()
                        : account.AccountPresetGroups.Select(x => x.PresetGroup).ToList();

                    var groups = Db.REFGroup.Where(x => x.InternalRef == null)
                        .Include(x => x.PresetGroups).ToList();

                    // Only groups without an InternalRef are considered, and each group is matched
                    // by its first loaded preset group alone. For example, a group holding P1 then
                    // P2 is skipped for an account that has only P2. Groups with no preset group
                    // yield null.
                    var presetAchs = (from g in groups
                                      let groupPg = g.PresetGroups.Count > 0 ? g.PresetGroups.First() : null
                                      where presetGroups.Contains(groupPg)
                                      from ag in g.AchGroups
                                      select ag.AchId).ToList();

                    // PresetGroupIds is null, not an empty array, when nothing is assigned, and
                    // this also holds for administrators. Achievement ids are deduplicated because
                    // one achievement can belong to several matching groups.
                    indModel.Account = new AccountModel
                    {
                        AccountId = account.Id,
                        Username = account.Username,
                        PresetGroupIds = account.AccountPresetGroups.Count == 0 ? null : account.AccountPresetGroups.Select(x => x.PresetGroupId).ToArray(),
                        PresetAchievementIds = presetAchs.Distinct().ToArray()
                    };
                }

#endif

                internalLogs += $"GetInd[Account]: {swInternal.ElapsedMilliseconds} ms; ";
            });
        }

        string TryGetLinkedAchievements(IndModel indModel, ref Stopwatch sw)
        {
            return Utils.WithInternalLogs(ref sw, (swInternal, internalLogs) =>
            {
                var id = indModel.Id;

                var rangePoints = Utility.Filters.GetRangePoints(true);

                // When the individual has no links, AchLinks is not assigned and only the final
                // timing entry is written.
                var achLinks = Db.Set<CORAchToInd>().Where(x => x.IndId == id).ToList();

                var achLinksIds = achLinks.Select(x => x.AchId).ToArray();

                if (achLinksIds.Count() > 0)
                {
                    var achLinkTypes = Db.Set<REFLinkType>().ToList();

                    internalLogs += $"GetInd[achLinksIds]: {swInternal.ElapsedMilliseconds} ms; ";
                    swInternal.Restart();

                    // The filter spans all dates and includes inactive individuals, so the only
                    // limits are the linked ids, the cached statuses and the exclusion of deleted
                    // achievements.
                    var achFilters = new FilterModel
                    {
                        Statuses = Utility.Filters.GetCachedStatuses(),
                        RangePoints = rangePoints,
                        Deleted = false,
                        StartDate = DateTime.MinValue,
                        EndDate = DateTime.MaxValue,
                        InactiveIndividuals = true,
                        LinkedAchievementsIds = achLinksIds
                    };

                    var acc = AccountContext.Current;
                    // AchListQuery applies the current account's visibility, so achievements
                    // hidden from this account are dropped. AchLinks can therefore be shorter than
                    // achLinks.
                    var achs = Utility.Security.AchListQuery(out _, achFilters).ToList().Select(a =>
                        a.ToItemModel(Db, acc)).ToList();

                    internalLogs += $"GetInd[achModels]: {swInternal.ElapsedMilliseconds} ms; ";
                    swInternal.Restart();

                    // Select is deferred, so the mapping actually runs at the ToList call below.
                    // Most of its time is logged under AchLinks rather than achLinksModels.
                    var indAchs = achs.Select(x =>
                    {
                        var indAchModel = new AchItemLinkedToIndModel(x);
                        // If the achievement is linked more than once, the first link is used. The
                        // next line throws if the link's type id is missing from REFLinkType.
                        var link = achLinks.First(z => z.AchId == x.Id);
                        var linkType = achLinkTypes.First(z => z.Id == link.LinkTypeId);
                        indAchModel.LinkTypeId = link.LinkTypeId;
                        indAchModel.LinkType = linkType.Title;
                        indAchModel.LinkSide = "child";
                        indAchModel.MinEffort = link.MinEffort;
                        indAchModel.MaxEffort = link.MaxEffort;
                        // Effort counts as set only when both the minimum and the maximum are
                        // present.
                        indAchModel.HasEffort = link.MinEffort != null && link.MaxEffort != null;
                        indAchModel.Incentive = link.Incentive;
                        return indAchModel;
                    });

                    internalLogs += $"GetInd[achLinksModels]: {swInternal.ElapsedMilliseconds} ms; ";
                    swInternal.Restart();

                    // Every entry has LinkSide "child", so the ordering is effectively by
                    // ascending status Order, then latest EndDate first.
                    indModel.AchLinks = indAchs.OrderByDescending(x => x.LinkSide)
                        .ThenBy(x => x.Status.Order)
                        .ThenByDescending(x => x.EndDate)
                        .ToList<AchItemLinkedModel>();
                }

                internalLogs += $"GetInd[AchLinks]: {swInternal.ElapsedMilliseconds} ms; ";
            });
        }

        string TryGetLinkedIndividuals(IndModel indModel, ref Stopwatch sw)
        {
            return Utils.WithInternalLogs(ref sw, (swInternal, internalLogs) =>
            {
                var id = indModel.Id;

                var rangePoints = Utility.Filters.GetRangePoints(true);

                // Where this individual is the parent, the other side is tagged "child" (direct
                // report). The next line tags links where it is the child as "parent" (manager).
                var indLinksfromc = Db.Set<CORIndToInd>().Where(x => x.ParentId == id).ToList().Select(x => new { LinkSide = "child", LinkSideT = "Direct Report", x.LinkTypeId, IndId = x.ChildId, Ind = x.Child });
                var indLinksfromp = Db.Set<CORIndToInd>().Where(x => x.ChildId == id).ToList().Select(x => new { LinkSide = "parent", LinkSideT = "Manager", x.LinkTypeId, IndId = x.ParentId, Ind = x.Parent });

                var indLinks = indLinksfromc.Union(indLinksfromp);

                var indLinksIds = indLinks.Select(x => x.IndId).ToArray();

                if (indLinksIds.Length > 0)
                {
                    var indLinkTypes = Db.Set<REFLinkType>().ToList();

                    internalLogs += $"GetInd[indLinksIds]: {swInternal.ElapsedMilliseconds} ms; ";
                    swInternal.Restart();

                    var indFilters = new FilterModel
                    {
                        Statuses = Utility.Filters.GetCachedStatuses().Where(x => x.SubjectTitle == "Individual").ToList(),
                        RangePoints = rangePoints,
                        LinkedIndividualsIds = indLinksIds
                    };

                    // The list query keeps only visible individuals among the linked ids that have
                    // Individual statuses. Linked people it filters out do not appear in IndLinks.
                    var linkedIndividuals = Utility.Security.IndListQuery(out _, indFilters).ToList().Select(i => i.ToItemModel(Db)).ToList();

                    internalLogs += $"GetInd[indModels]: {swInternal.ElapsedMilliseconds} ms; ";
                    swInternal.Restart();

                    var indInds = linkedIndividuals.Select(x =>
                    {
                        // Child-side links come before parent-side ones in indLinks. So for
                        // someone linked both ways, First picks the child-side link. First throws
                        // if the link type is missing from REFLinkType.
                        var link = indLinks.First(z => z.IndId == x.Id);
                        var indIndModel = new IndItemLinkedModel(x);
                        var linkType = indLinkTypes.First(z => z.Id == link.LinkTypeId);
                        indIndModel.LinkTypeId = link.LinkTypeId;
                        // The title follows the direction: LinkedTitle1 is used for direct reports
                        // and LinkedTitle2 for managers.
                        indIndModel.LinkType = link.LinkSide == "child" ? linkType.LinkedTitle1 : linkType.LinkedTitle2;
                        indIndModel.LinkSide = link.LinkSide;

                        return indIndModel;
                    });

                    internalLogs += $"GetInd[indLinksModels]: {swInternal.ElapsedMilliseconds} ms; ";
                    swInternal.Restart();

                    indModel.IndLinks = indInds
                        .OrderBy(x => x.LastName)
                        .ThenBy(x => x.FirstName).ToList();
                }

                internalLogs += $"GetInd[IndLinks]: {swInternal.ElapsedMilliseconds} ms; ";
            });
        }

        string TryGetIndividualHyperlinks(IndModel indModel, ref Stopwatch sw)
        {
            return Utils.WithInternalLogs(ref sw, (swInternal, internalLogs) =>
            {
                var indId = indModel.Id;
                var links = Db.Set<CORIndToAttachment>().Where(x => x.IndId == indId && x.Attachment.TypeRef == Attain.Contract.Enums.AttachmentType.Uri).Include(x => x.Attachment).ToList();
                indModel.Hyperlinks = links.Select(x => x.Attachment.ToHyperlinkItemModel(modifiedBy => E2M.GetIndNameByAccId(Db, modifiedBy))).ToList();
                internalLogs += $"GetInd[Hyperlinks]: {swInternal.ElapsedMilliseconds} ms; ";
            });
        }

        string TryGetIndividualAttachments(IndModel indModel, ref Stopwatch sw)
        {
            return Utils.WithInternalLogs(ref sw, (swInternal, internalLogs) =>
            {
                var indId = indModel.Id;
                // Only File and Sharepoint attachments are kept. Include loads each Attachment
                // so the mapping below needs no extra query.
                var attachs = Db.Set<CORIndToAttachment>().Where(x => x.IndId == indId && (x.Attachment.TypeRef == Attain.Contract.Enums.AttachmentType.File || x.Attachment.TypeRef == Attain.Contract.Enums.AttachmentType.Sharepoint)).Include(x=> x.Attachment).ToList();

                // The callback turns each modifying account id into a person's name through
                // GetIndNameByAccId, and it runs once per attachment.
                indModel.Attachments = attachs.Select(x => x.ToAttachmentItemModel(modifiedBy => E2M.GetIndNameByAccId(Db, modifiedBy))).ToList();

                internalLogs += $"GetInd[Attachments]: {swInternal.ElapsedMilliseconds} ms; ";
            });
        }

        string TryGetBonuses(IndModel indModel, ref Stopwatch sw)
        {
            return Utils.WithInternalLogs(ref sw, (swInternal, internalLogs) =>
            {
                indModel.Bonuses = new List<BonusItemModel>{
                    GetBonus(1)
                };
                internalLogs += $"GetInd[Bonus]: {swInternal.ElapsedMilliseconds} ms; ";
            });
        }

        #endregion

        #region Others

        public ICollection<ModeModel> GetNestedLayoutModes()
        {
            // The "nested*l1-items-no-forced" entry is the Default one and the fallback used by
            // GetNestedLayoutMode and TryGetDefaultSettings. Renaming its InternalId would make
            // those First calls throw.
            var modes = new List<ModeModel>
            {
                new ModeModel { Id = 2, Title = "L1 Items", InternalId = "nested*l1-items", Active = true, Default = false },
                new ModeModel { Id = 4, Title = "L1 Items (No Forced)", InternalId = "nested*l1-items-no-forced", Active = true, Default = true },
            };

            return modes;
        }

        public ModeModel GetNestedLayoutMode(int accountId)
        {
            var modes = GetNestedLayoutModes();

            // Reads the account's stored nested layout choice. The value is null when the account
            // has no such setting.
            var accValue = (from accSetting in Db.Set<AccountSetting>()
                            where accSetting.AccountId == accountId && accSetting.InternalRef == "nested*layout-mode"
                            select accSetting.Value).FirstOrDefault();

            // A missing or unknown stored value falls back to the default. For example,
            // "nested*l1-items" gives Id 2, while no setting or "rgraph*l1-items" gives Id 4.
            var mode = modes.FirstOrDefault(x => x.InternalId == accValue);

            if (mode == null)
                mode = modes.First(x => x.InternalId == "nested*l1-items-no-forced");

            return mode;
        }

        public ModeModel GetRgraphLayoutMode(int accId)
        {
            // The first matching setting row for the account is used.
            var accSetting = Db.Set<AccountSetting>().FirstOrDefault(s =>
                    s.InternalRef == "rgraph*layout-mode" &&
                    s.AccountId == accId
            );
            ModeModel theMode = null;

            if (accSetting != null)
            {
                // Unlike the nested lookup, Single throws when the stored value matches no rgraph
                // mode. For example, a stored "rgraph*l1-items" gives Id 2, but any other unknown
                // value raises an exception.
                theMode = GetRgraphLayoutModes().Single(x => x.InternalId == accSetting.Value);
            }
            else
            {
                // With no setting, the account gets the single Default mode,
                // "rgraph*individual-items" (Id 1). Exactly one entry must stay flagged Default,
                // or Single throws.
                theMode = GetRgraphLayoutModes().Single(x => x.Default == true);
            }

            return theMode;
        }

        public ICollection<ModeModel> GetRgraphLayoutModes()
        {
            // A new list is returned on each call, so a caller that changes it does not affect
            // later calls.
            var modes = new List<ModeModel>
            {
                new ModeModel { Id = 1, Title = "Individual Items", InternalId = "rgraph*individual-items", Active = true, Default = true },
                new ModeModel { Id = 2, Title = "L1 Items", InternalId = "rgraph*l1-items", Active = true, Default = false },
            };

            return modes;
        }

        BonusItemModel GetBonus(int id)
        {
            return new BonusItemModel()
            {
                Id = 1,
                Title = "FY 2018 Total Bonus",
                Value = ""
            };
        }

        #endregion
    }
}
