/*
 * Review field definition with versioned history. SYSReviewField carries a title, type code,
 * target, active and reusable flags and a display order, and links to its SYSReviewValue rows
 * through Values. OnCreateHistory copies those scalar fields into a SYSReviewFieldHistory, which
 * takes its Id only through SetRecordId.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json;
using Attain.Storage.Contract;

namespace Attain.Storage.Entities
{
    public class SYSReviewField: VersionableWithHistory<SYSReviewFieldHistory>
    {
        /// <summary>
        /// Option Id
        /// </summary>
        public override int Id { get; set; }
        /// <summary>
        /// Ref Id (if not null)
        /// </summary>
        public string? InternalRef { get; set; }
        /// <summary>
        /// Title shown to the user
        /// </summary>
        public string? Title { get; set; }
        /// <summary>
        /// Type is a plain int and Target a free string; neither is checked in this class.
        /// </summary>
        public int Type { get; set; }
        public bool Active { get; set; }
        public string? Target { get; set; }
        /// <summary>
        /// Will this field survive when a new review is created?
        /// </summary>
        public bool Reusable { get; set; }
        /// <summary>
        /// Display order
        /// </summary>
        public int Order { get; set; }

        #region Nav
        /// <summary>
        /// Inverse side of SYSReviewValue.FieldId; it is left out of history snapshots.
        /// </summary>
        public virtual ICollection<SYSReviewValue>? Values { get; set; }
        #endregion

        public override int GetRecordId() => Id;
        protected override void OnCreateHistory(SYSReviewFieldHistory history)
        {
            // Id is not copied here, unlike SYSNotify and SYSRule, which copy it directly.
            history.InternalRef = this.InternalRef;
            history.Title = this.Title;
            history.Type = this.Type;
            history.Active = this.Active;
            history.Target = this.Target;
            history.Reusable = this.Reusable;
            history.Order = this.Order;
        }
    }

    public class SYSReviewFieldHistory : History
    {
        public int Id { get; set; }
        public string? InternalRef { get; set; }
        public string? Title { get; set; }
        public int Type { get; set; }
        public bool Active { get; set; }
        public string? Target { get; set; }
        public bool Reusable { get; set; }
        public int Order { get; set; }
        public override void SetRecordId(int id) => Id = id;
    }

}
