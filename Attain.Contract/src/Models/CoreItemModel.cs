/*
 * Core item with identity, text, status and type, dates, owners, departments, agreement, progress,
 * visibility, security and review state. Owner strings and ids are derived on each read from
 * PrimaryInds. Overdue is derived from Status and EndDate against today's UTC date. The
 * parameterless constructor fills ItemType, Agreement and PrimaryInds so these work on a fresh
 * instance.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using System.Net;
using Attain.Contract.Enums;

namespace Attain.Contract.Models
{
    public class CoreItemModel
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Type { get; set; }

        [Obsolete("Use ItemType instead.")]
        public string AchType { get; set; }
        public StaItemModel Status { get; set; }
        public TypItemModel ItemType { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public DateTime? NextDate { get; set; }
        public int Version { get; set; }
        public CoreItemModel Owner { get; set; }
        public IList<IndWithInfoModel> PrimaryInds { get; set; }
        /// <summary>
        /// Joins owner titles with a comma and a space, so titles A and B give "A, B"; an empty
        /// list gives an empty string, and a PrimaryInds set to null makes Select throw.
        /// </summary>
        public string Owners => string.Join(", ", this.PrimaryInds.Select(x => x.Title));

        public string OwnersHtml
        {
            get
            {
                List<string> owners = new List<string>();
                for (int i = 0; i < PrimaryInds.Count; i++)
                {
                    // Both the color and the title are HTML-encoded, so markup in either value
                    // shows as text instead of breaking the span or its style attribute.
                    owners.Add($"<span style=\"color:{WebUtility.HtmlEncode(this.PrimaryInds[i].Color)};\">{WebUtility.HtmlEncode(this.PrimaryInds[i].Title)}</span>");
                }
                return string.Join(", ", owners);
            }
        }
        /// <summary>
        /// Builds a new list on each read, so changing it leaves PrimaryInds untouched.
        /// </summary>
        public IList<int> OwnerIndIds => this.PrimaryInds.Select(x => x.Id).ToList();
        public bool ActiveOwner { get; set; }
        public string OwnersEmails { get; set; }
        public string Departments { get; set; }
        public IList<int> DepartmentIds { get; set; }
        [Obsolete("Use Agreement property.")]
        public bool PendingAgreement { get; set; }
        [Obsolete("Use Agreement property.")]
        public bool AgreementWithNote { get; set; }
        public AgreementInfoModel Agreement { get; set; }
        public bool Confirm { get; set; }
        public int ForcedLevel { get; set; }
        public int? Complete { get; set; }
        public int? Priority { get; set; }
        /// <summary>
        /// True only when Status is active or null and EndDate falls before today's UTC date. An
        /// item ending today, an inactive one, or one with no EndDate gives false.
        /// </summary>
        public bool Overdue
        {
            get
            {
                // The ?? true fallback makes a missing Status count as active.
                if (this.Status?.Active ?? true)
                    if (this.EndDate.HasValue)
                        return this.EndDate.Value < DateTime.UtcNow.Date;
                return false;
            }
        }
        public VisibilityType Visibility { get; set; }
        public bool Unsecured { get; set; }
        public SecuritySettingsModel Security { get; set; }
        public bool WaitForAchLinks { get; set; }

        public StaItemModel ReviewStatus { get; set; }
        public bool InReview { get; set; }
        public ReviewItemModel[] Review { get; set; }

        public int SuggestionCount { get; set; }
        public int NotificationCount { get; set; }

        /// <summary>
        /// Chains to the parameterless constructor first, so the default objects exist before
        /// CopyProperties copies from baseObject with true as its second argument.
        /// </summary>
        public CoreItemModel(CoreItemModel baseObject) : this()
        {
            this.CopyProperties(baseObject, true);
        }
        public CoreItemModel()
        {
            this.ItemType = new TypItemModel();
            this.Agreement = new AgreementInfoModel();
            this.PrimaryInds = new List<IndWithInfoModel>();
        }
    }

}
