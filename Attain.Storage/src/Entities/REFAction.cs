using Attain.Contract.Enums;
using Attain.Storage.Contract;

namespace Attain.Storage.Entities
{
    public class REFAction : VersionableWithHistory<REFActionHistory>
    {
        public override int Id { get; set; }
        public string Title { get; set; }
        public string InternalRef { get; set; }
        public bool Active { get; set; }
        public ActionCategory Category { get; set; }

        /// <summary>
        /// Unique record ID of the entity.
        /// </summary>
        public override int GetRecordId() => Id;

        /// <summary>
        /// Can be used to read the database entity and automatically update the
        /// history record with values from the entity.
        /// </summary>
        /// <param name="history"></param>
        protected override void OnCreateHistory(REFActionHistory history)
        {
            history.Id = Id;
            history.InternalRef = InternalRef;
            history.Active = Active;
            history.Title = Title;
            history.Category = Category;
        }
    }

    public class REFActionHistory : History
    {
        public int Id { get; set; }
        public string InternalRef { get; set; }
        public bool Active { get; set; }
        public string Title { get; set; }
        public ActionCategory Category { get; set; }
        public override void SetRecordId(int id) => Id = id;
    }
}
