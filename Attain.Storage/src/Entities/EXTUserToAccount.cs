using Attain.Storage.Contract;
using System.ComponentModel.DataAnnotations.Schema;

namespace Attain.Storage.Entities
{
    public class EXTUserToAccount : VersionableWithHistory2<EXTUserToAccountHistory>
    {
        public override int Id { get; set; }
        public string InternalId { get; set; }
        [ForeignKey("Account")]
        public int AccountId { get; set; }
        public virtual CORAccount Account { get; set; }
        /// <summary>
        /// Unique record ID of the entity.
        /// </summary>
        public override int GetRecordId() => Id;

        /// <summary>
        /// Can be used to read the database entity and automatically update the
        /// history record with values from the entity.
        /// </summary>
        /// <param name="history"></param>
        protected override void OnCreateHistory(EXTUserToAccountHistory history)
        {
            history.Id = Id;
            history.InternalId = InternalId;
            history.AccountId = AccountId;
        }
    }

    public class EXTUserToAccountHistory : History
    {
        public int Id { get; set; }
        public string InternalId { get; set; }
        public int AccountId { get; set; }
        public override void SetRecordId(int id) => Id = id;
    }
}
