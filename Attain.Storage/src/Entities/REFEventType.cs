using Attain.Storage.Contract;

namespace Attain.Storage.Entities
{
    public class REFEventType: VersionableWithHistory<REFEventTypeHistory>
    {
        public override int Id { get; set; }
        public string InternalRef { get; set; }
        public bool Active { get; set; }
        public string Title { get; set; }

        /// <summary>
        /// Unique record ID of the entity.
        /// </summary>
        public override int GetRecordId() => Id;

        /// <summary>
        /// Can be used to read the database entity and automatically update the
        /// history record with values from the entity.
        /// </summary>
        /// <param name="history"></param>
        protected override void OnCreateHistory(REFEventTypeHistory history)
        {
            history.Id = Id;
            history.InternalRef = InternalRef;
            history.Active = Active;
            history.Title = Title;
        }
    }

    public class REFEventTypeHistory : History
    {
        public int Id { get; set; }
        public string InternalRef { get; set; }
        public bool Active { get; set; }
        public string Title { get; set; }
        public override void SetRecordId(int id) => Id = id;
    }
}
