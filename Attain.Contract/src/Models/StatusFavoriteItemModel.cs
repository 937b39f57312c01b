/*
 * Names a saved set of statuses, holding their ids in StatusIds and full models in Statuses;
 * nothing here keeps the two in step.
 */
using System.Collections.Generic;

namespace Attain.Contract.Models
{
    public class StatusFavoriteItemModel
    {
        #region Public Properties

        public int Id { get; set; }

        public string Title { get; set; }

        public bool BuiltIn { get; set; }

        public int Version { get; set; }

        public int[] StatusIds { get; set; }

        public string SubjectInternalRef { get; set; }

        public ICollection<StaItemModel> Statuses { get; set; }

        #endregion Public Properties
    }
}
