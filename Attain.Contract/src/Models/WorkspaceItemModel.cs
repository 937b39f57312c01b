/*
 * Describes a workspace with an id, a title, active and production flags, and a workspace type.
 */
using Attain.Contract.Enums;

namespace Attain.Contract.Models
{
    public class WorkspaceItemModel
    {
        #region Public Properties

        public int Id { get; set; }

        public string Title { get; set; }

        public bool Active { get; set; }

        public bool Production { get; set; }
        public WorkspaceType Type { get; set; }

        #endregion Public Properties
    }
}
