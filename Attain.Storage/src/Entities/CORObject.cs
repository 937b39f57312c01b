using Attain.Storage.Contract;
using System;

namespace Attain.Storage.Entities
{
    public class CORObject: VersionableWithHistory<CORObjectHistory>
    {
        public override int Id { get; set; }
        public Guid Guid { get; set; }
        public string Type { get; set; }
        public string Data { get; set; }

        /// <summary>
        /// Unique record ID of the entity.
        /// </summary>
        public override int GetRecordId() => Id;

        /// <summary>
        /// Can be used to read the database entity and automatically update the
        /// history record with values from the entity.
        /// </summary>
        /// <param name="history"></param>
        protected override void OnCreateHistory(CORObjectHistory history)
        {
            history.Guid = Guid;
            history.Type = Type;
            history.Data = Data;
        }
    }

    public class CORObjectHistory : History
    {
        public int Id { get; set; }
        public Guid Guid { get; set; }
        public string Type { get; set; }
        public string Data { get; set; }

        public override void SetRecordId(int id) => Id = id;
    }
}
