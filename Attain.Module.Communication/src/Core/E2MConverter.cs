/*
 * Converts storage entities for achievements, individuals, statuses, types, deliverables, targets
 * and notes into the contract item models. Some conversions also read the database: achievement
 * owners, deliverable links and the auto-link setting. For that they use a database context that
 * is created only on first use and is disposed together with the converter. Achievement conversion
 * calls the status, type and individual conversions; individuals get a colour from their status
 * and linked account.
 */
using Attain.Contract;
using Attain.Contract.Enums;
using Attain.Contract.Models;
using Attain.Module.Communication.Storage.Entities;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Attain.Module.Communication.Core
{
    [Export(typeof(E2MConverter))]
    public class E2MConverter : IDisposable
    {
        /// <summary>
        /// Stays uncreated until Db is first read, so a converter that never queries opens no
        /// context.
        /// </summary>
        Lazy<Storage.CommunicationDbContext> _db;
        private bool _disposed;

        Storage.CommunicationDbContext Db => _db.Value;

        public E2MConverter(Lazy<Storage.CommunicationDbContext> db)
        {
            _db = db;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the context only if it was created; the _disposed flag makes a second call do
        /// nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            if (disposing)
            {
                if (_db.IsValueCreated)
                    _db.Value.Dispose();
                _db = null;
            }
            _disposed = true;
        }

        /// <summary>
        /// Reads corAch.Status, corAch.ItemType with its Subject and TypToSta, and a non-null
        /// ReviewStatus, so these must be loaded before the call.
        /// </summary>
        internal AchItemModel AchToAchItemModel(CORAch corAch, bool getDeliverables = false)
        {
            // Owners are loaded first and sorted by last name for PrimaryInds below.
            var owners = GetAchOwners(corAch);
            var model = new AchItemModel()
            {
                Id = corAch.Id,
                Title = corAch.Title,
                StartDate = corAch.StartDate,
                EndDate = corAch.EndDate,
                NextDate = corAch.NextDate,
                Status = StaToStaItemModel(corAch.Status),
                ItemType = TypToTypItemModel(corAch.ItemType),
                Description = corAch.Description,
                Type = "ach",
                AchType = "out",
                Agreement = new AgreementInfoModel
                {
                    HideApproval = corAch.HideApproval,
                    FirstTime = (!corAch.Agree && corAch.AgreeCount == 0),
                    Pending = !corAch.Agree,
                    ChangesCount = corAch.PendingAgreeCount,
                    Approve = corAch.Approve
                },
                Complete = corAch.Complete,
                Priority = corAch.Priority,
                PrimaryInds = owners.OrderBy(x => x.LastName).Select(x => IndToItemWithColor(x)).ToList(),
                ForcedLevel = corAch.Level,
                ReviewStatus = corAch.ReviewStatus != null ? StaToStaItemModel(corAch.ReviewStatus) : null,
                Confirm = corAch.Confirm,
                SuggestionCount = corAch.SuggestionCount
            };

            // Deliverables are loaded only on request, newest first by CreatedAt, and without
            // their targets.
            if (getDeliverables)
            {
                var deliverablesLink = Db.Set<CORAchToAchDeliverable>()
                                            .Where(x => x.AchId == corAch.Id)
                                            .Include(x => x.Deliverable)
                                            .ToList();
                model.Deliverables = deliverablesLink.OrderByDescending(x => x.CreatedAt).Select(x => DeliverableToItemModel(x.Deliverable))
                                                .ToList();
            }

            return model;
        }

        /// <summary>
        /// Owners are individuals linked through a role marked Primary; the rows are loaded with
        /// their navigations and converted in memory.
        /// </summary>
        internal IList<IndItemModel> GetAchOwners(CORAch corAch)
        {
            return Db.Set<CORAchToInd>()
                        .Where(x => x.AchId == corAch.Id && x.Role.Primary)
                        .Include(x => x.Ind)
                        .Include(x => x.Ind.Status)
                        .Include(x => x.Ind.ItemType)
                        .Include(x => x.Ind.ItemType.Subject)
                        .ToList()
                        .Select(x => IndToIndItemModelLight(x.Ind)).ToList();
        }

        /// <summary>
        /// Active is taken from the status's Open flag and Enabled from its Active flag;
        /// corSta.Subject must be loaded.
        /// </summary>
        internal StaItemModel StaToStaItemModel(REFStatus corSta)
        {
            return new StaItemModel()
            {
                Id = corSta.Id,
                InternalRef = corSta.InternalRef,
                Title = corSta.Title,
                Color = corSta.Color,
                Active = corSta.Open,
                Enabled = corSta.Active,
                Order = corSta.Order,
                Default = corSta.Default,
                SubjectId = corSta.Subject.Id,
                SubjectTitle = corSta.Subject.Title,
                ReqAgreeNote = corSta.ReqAgreeNote,
                Requires = corSta.Requires,
                Achieved = corSta.Achieved
            };
        }

        internal TypItemModel TypToTypItemModel(REFType corTyp)
        {
            var dftAutoLinkId = corTyp.AutoLinkTypeId;
            var dftAutoSignedInAutoLinkId = Db.Set<REFSetting>().GetSetting<int?>(x => x.AchToIndAutoLinkSignedInUser);
            // Picks the type's AutoLinkTypeId if it is above 0, otherwise the site setting if it
            // is above 0, otherwise 8. For example, AutoLinkTypeId 0 with setting 5 gives 5, and 0
            // with no setting gives 8.
            var linkToTypeId = dftAutoLinkId > 0 ? dftAutoLinkId : (dftAutoSignedInAutoLinkId.HasValue && dftAutoSignedInAutoLinkId.Value > 0 ? dftAutoSignedInAutoLinkId.Value : 8);

            return new TypItemModel()
            {
                Id = corTyp.Id,
                InternalId = corTyp.InternalRef,
                Title = corTyp.Title,
                Active = corTyp.Active,
                BuiltIn = corTyp.BuiltIn,
                Default = corTyp.Default,
                Order = corTyp.Order,
                AutoLink = Db.Set<REFSetting>().GetSetting<int?>(x => x.AchToIndAutoLinkSignedInUser) > 0 ? true : false,
                Type = corTyp.Subject.Title.Substring(0, 3).ToLower(),
                SubjectId = corTyp.Subject.Id,
                SubjectInternalRef = corTyp.Subject.InternalRef,
                SubjectTitle = corTyp.Subject.Title,
                DefaultLinkTypeId = linkToTypeId,
                DeliverablesAccessMode = (AddItemAccessMode)corTyp.DeliverableOption,
                IndicatorsAccessMode = (AddItemAccessMode)corTyp.IndicatorOption,
                TargetsAccessMode = (AddItemAccessMode)corTyp.TargetOption,
                Version = corTyp.Version,
                ReqAgreeNote = corTyp.ReqAgreeNote,
                Statuses = corTyp.TypToSta.Select(x => x.StatusId).ToList()
            };
        }

        /// <summary>
        /// An inactive individual gets its status colour; an active one gets "orange" for an ETL
        /// issue or an inactive linked account, otherwise null. With no linked account,
        /// LinkedAccount?.Active is null, so only EtlIssue can make it orange.
        /// </summary>
        internal IndWithInfoModel IndToItemWithColor(IndItemModel ind)
        {
            var color = !ind.Status.Active ? ind.Status.Color :
                              (ind.EtlIssue || (ind.Status.Active && ind.LinkedAccount?.AccId != 0 && ind.LinkedAccount?.Active == false)) ? "orange" :
                              null;
            return new IndWithInfoModel()
            {
                Id = ind.Id,
                Title = GetIndTitle(ind),
                Color = color,
                LastName = ind.LastName,
                Active = ind.Status.Active
            };
        }

        /// <summary>
        /// A PreferredName that is empty but not null is still used here, unlike the overload
        /// below, which also skips whitespace.
        /// </summary>
        internal string GetIndTitle(CORInd corInd) => corInd.PreferredName ?? corInd.FirstName + " " + corInd.LastName;

        internal string GetIndTitle(IndItemModel ind) => string.IsNullOrWhiteSpace(ind.PreferredName) ? ind.FirstName + " " + ind.LastName : ind.PreferredName;

        /// <summary>
        /// Targets are loaded only when withTargets is set; otherwise the list is empty, never
        /// null.
        /// </summary>
        internal DeliverableItemModel DeliverableToItemModel(AchDeliverable del, bool withTargets = false)
        {
            return new DeliverableItemModel()
            {
                Id = del.Id,
                Description = del.Description,
                Conjunction = del.Conjunction,
                Order = del.Order,
                UniqueId = del.UniqueId,
                CreatedAt = del.CreatedAt,
                Targets = withTargets ? del.TargetLinks.Select(x => TargetToItemModel(x.Target)).ToList() : new List<TargetItemModel>()
            };
        }

        internal TargetItemModel TargetToItemModel(AchTarget tar)
        {
            // Fixed separators make the text the same under any culture: 1234.5 gives "1,234.50",
            // with "$" in front for type "fin" or "%" after it for type "pct".
            var nfi = new NumberFormatInfo() { NumberGroupSeparator = ",", NumberDecimalSeparator = "." };
            var num = tar.Value.ToString("#,0.00", nfi);
            var formattedValue = (tar.Type.InternalRef == "fin" ? "$" : "") + num + (tar.Type.InternalRef == "pct" ? "%" : "");

            return new TargetItemModel()
            {
                Id = tar.Id,
                Label = tar.Title,
                Value = tar.Value.ToString("0.00", nfi),
                FormattedValue = formattedValue,
                ItemType = TypToTypItemModel(tar.Type),
                Condition = TargetConditionToModel(tar.ConditionRef),
                UniqueId = tar.UniqueId
            };
        }

        /// <summary>
        /// Only condition ID 2 maps to "gte", which is the default and first in order; every other
        /// ID maps to "lte".
        /// </summary>
        internal TargetConditionModel TargetConditionToModel(int conditionId)
        {
            return new TargetConditionModel()
            {
                Id = conditionId,
                InternalId = conditionId == 2 ? "gte" : "lte",
                Title = conditionId == 2 ? "Greater than or equal to" : "Less than or equal to",
                Order = conditionId == 2 ? 1 : 2,
                Default = conditionId == 2
            };
        }

        internal IndItemModel IndToIndItemModelLight(CORInd corInd)
        {
            var model = new IndItemModel()
            {
                Id = corInd.Id,
                Title = GetIndTitle(corInd),
                PreferredName = GetIndTitle(corInd),
                FirstName = corInd.FirstName,
                LastName = corInd.LastName,
                Status = StaToStaItemModelLight(corInd.Status),
                ItemType = TypToTypItemModelLight(corInd.ItemType),
                Type = "ind"
            };

            // Only the first linked account is used; with none, LinkedAccount stays null and
            // EtlIssue stays false.
            var linkedAccount = corInd.Accounts.FirstOrDefault();
            if (linkedAccount != null)
            {
                model.LinkedAccount = new AccountModel
                {
                    AccId = linkedAccount.Id,
                    Active = linkedAccount.Active,
                };
                model.EtlIssue = linkedAccount.EtlIssue;
            }

            if (model.Status != null)
            {
                // The status colour is replaced by "orange" here, so IndToItemWithColor also
                // returns orange for an inactive individual that has an ETL issue.
                if (model.EtlIssue || (model.Status.Active && linkedAccount?.Active == false))
                {
                    model.Status.Color = "orange";
                }
            }

            return model;
        }

        internal StaItemModel StaToStaItemModelLight(REFStatus corSta)
        {
            return new StaItemModel()
            {
                Id = corSta.Id,
                InternalRef = corSta.InternalRef,
                Title = corSta.Title,
                Color = corSta.Color,
                Active = corSta.Open,
                Enabled = corSta.Active,
                ReqAgreeNote = corSta.ReqAgreeNote,
                Achieved = corSta.Achieved,
                Order = corSta.Order,
                Requires = corSta.Requires
            };
        }

        /// <summary>
        /// Reads the same fallback chain for the link type as TypToTypItemModel, but fills fewer
        /// fields.
        /// </summary>
        internal TypItemModel TypToTypItemModelLight(REFType corTyp)
        {
            var dftAutoLinkId = corTyp.AutoLinkTypeId;
            var dftAutoSignedInAutoLinkId = Db.Set<REFSetting>().GetSetting<int?>(x => x.AchToIndAutoLinkSignedInUser);
            var linkToTypeId = dftAutoLinkId > 0 ? dftAutoLinkId : (dftAutoSignedInAutoLinkId.HasValue && dftAutoSignedInAutoLinkId.Value > 0 ? dftAutoSignedInAutoLinkId.Value : 8);

            return new TypItemModel()
            {
                Id = corTyp.Id,
                InternalId = corTyp.InternalRef,
                Title = corTyp.Title,
                Active = corTyp.Active,
                AutoLink = Db.Set<REFSetting>().GetSetting<int?>(x => x.AchToIndAutoLinkSignedInUser) > 0 ? true : false,
                Type = corTyp.Subject.Title.Substring(0, 3).ToLower(),
                SubjectInternalRef = corTyp.Subject.InternalRef,
                DefaultLinkTypeId = linkToTypeId,
                DeliverablesAccessMode = (AddItemAccessMode)corTyp.DeliverableOption,
                IndicatorsAccessMode = (AddItemAccessMode)corTyp.IndicatorOption,
                TargetsAccessMode = (AddItemAccessMode)corTyp.TargetOption,
                ReqAgreeNote = corTyp.ReqAgreeNote
            };
        }

        /// <summary>
        /// Created is true only when the note was never changed after it was made; CreatedAt and
        /// CreatedBy come from the last change, and getName turns the ID of whoever made it into a
        /// name. A note with no type gets ID 0 and the title "Achievement Note".
        /// </summary>
        internal NoteItemModel NoteToItemModel(CORNote corNot, Func<int, string> getName) => new NoteItemModel()
        {
            Id = corNot.Id,
            Title = corNot.Title,
            Text = corNot.Description,
            ItemType = new TypItemModel() { Type = "not" },
            Type = new TypItemModel()
            {
                Id = corNot.Type?.Id ?? 0,
                Title = corNot.Type?.Title ?? "Achievement Note",
                InternalId = corNot.Type?.InternalRef ?? "nch"
            },
            Created = corNot.CreatedAt == corNot.ModifiedAt,
            CreatedAt = corNot.ModifiedAt,
            CreatedBy = getName(corNot.ModifiedBy)
        };
    }
}
