using Attain.Contract.Enums;
using Attain.Storage.Contract;

namespace Attain.Storage.Entities
{
    public class CORWorkspace: VersionableWithHistory<CORWorkspaceHistory>
    {
        public override int Id { get; set; }
        public string Title { get; set; }
        public bool Active { get; set; }
        public bool Production { get; set; }
        public WorkspaceType Type { get; set; }

        /// <summary>
        /// Unique record ID of the entity.
        /// </summary>
        public override int GetRecordId() => Id;

        /// <summary>
        /// Can be used to read the database entity and automatically update the
        /// history record with values from the entity.
        /// </summary>
        /// <param name="history"></param>
        protected override void OnCreateHistory(CORWorkspaceHistory history)
        {
            history.Title = Title;
            history.Active = Active;
            history.Production = Production;
            history.Type = Type;
        }
    }

    public class CORWorkspaceHistory : History
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public bool Active { get; set; }
        public bool Production { get; set; }
        public WorkspaceType Type { get; set; }

        public override void SetRecordId(int id) => Id = id;
    }
}
