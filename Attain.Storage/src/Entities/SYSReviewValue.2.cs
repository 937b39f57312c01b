/*
 * Review value entity tied to one SYSReviewField through FieldId, with a history class that
 * snapshots the value text and field id.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Attain.Contract.Enums;
using Attain.Storage.Contract;

namespace Attain.Storage.Entities
{
    public class SYSReviewValue : VersionableWithHistory<SYSReviewValueHistory>
    {
        /// <summary>
        /// Option Id
        /// </summary>
        public override int Id { get; set; }
        public string? Value { get; set; }
        /// <summary>
        /// Field to which this value belongs
        /// </summary>
        [ForeignKey(nameof(Field))]
        public int FieldId { get; set; }
        public virtual SYSReviewField? Field { get; set; }
        public override int GetRecordId() => Id;

        protected override void OnCreateHistory(SYSReviewValueHistory history)
        {
            // Only Value and FieldId are copied; the history's Id is set only by SetRecordId.
            history.Value = this.Value;
            history.FieldId = this.FieldId;
        }
    }

    public class SYSReviewValueHistory: History
    {
        public int Id { get; set; }
        public string? Value { get; set; }
        public int FieldId { get; set; }
        public override void SetRecordId(int id) => Id = id;
    }
}
