/*
 * Stores a support request tied to an account, with a required category, an optional status, a
 * platform name, a description and an application log text. OnCreateHistory copies every scalar
 * column, including Id, into a CORSupportHistory row that mirrors the entity's types and
 * nullability. The Category, Status and Account navigation properties are not read, so only their
 * foreign key ids reach the history.
 */
using Attain.Storage.Contract;
using System.ComponentModel.DataAnnotations.Schema;

namespace Attain.Storage.Entities
{
    public class CORSupport: VersionableWithHistory<CORSupportHistory>
    {
        public override int Id { get; set; }
        public string Platform { get; set; }
        public string Description { get; set; }
        [ForeignKey("Category")]
        public int CategoryId { get; set; }
        public virtual REFSupportCategory Category { get; set; }
        [ForeignKey("Status")]
        public int? StatusId { get; set; }
        public virtual REFStatus Status { get; set; }
        public string AppLog { get; set; }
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
        protected override void OnCreateHistory(CORSupportHistory history)
        {
            // Setting Id here ties the snapshot to its row directly, while SetRecordId on the
            // history can set the same value on its own.
            history.Id = Id;
            history.Platform = Platform;
            history.Description = Description;
            history.AppLog = AppLog;
            history.AccountId = AccountId;
            history.CategoryId = CategoryId;
            history.StatusId = StatusId;
        }
    }

    public class CORSupportHistory : History
    {
        public int Id { get; set; }
        public string Platform { get; set; }
        public string Description { get; set; }
        public int CategoryId { get; set; }
        /// <summary>
        /// Kept nullable to match the entity, so copying a request with no status does not fail.
        /// </summary>
        public int? StatusId { get; set; }
        public string AppLog { get; set; }
        public int AccountId { get; set; }

        public override void SetRecordId(int id) => Id = id;
    }
}
