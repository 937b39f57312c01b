using Attain.Storage.Contract;
using System.ComponentModel.DataAnnotations.Schema;

namespace Attain.Storage.Entities
{
    public class COROrg: VersionableWithHistory<COROrgHistory>
    {
        public override int Id { get; set; }
        public string Title { get; set; }
        [ForeignKey(nameof(Status))]
        public int StatusId { get; set; }
        public virtual REFStatus Status { get; set; }
        [ForeignKey(nameof(ItemType))]
        public int TypeId { get; set; }
        public virtual REFType ItemType { get; set; }

        /// <summary>
        /// Unique record ID of the entity.
        /// </summary>
        public override int GetRecordId() => Id;

        /// <summary>
        /// Can be used to read the database entity and automatically update the
        /// history record with values from the entity.
        /// </summary>
        /// <param name="history"></param>
        protected override void OnCreateHistory(COROrgHistory history)
        {
            history.Title = Title;
            history.StatusId = Status?.Id ?? StatusId;
            history.TypeId = ItemType?.Id ?? TypeId;
        }
    }

    public class COROrgHistory : History
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public int StatusId { get; set; }
        public int TypeId { get; set; }
        public override void SetRecordId(int id) => Id = id;
    }
}
