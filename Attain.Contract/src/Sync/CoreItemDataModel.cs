/*
 * Base for achievement and indicator sync data, holding an id, security settings and lists of
 * links to achievements and indicators.
 */
using Attain.Contract.Models;
using System.Collections.Generic;

namespace Attain.Contract.Sync
{
    public abstract class CoreItemDataModel
    {
        public int Id { get; set; } //Id or negative UID

        public SecuritySettingsModel Security { get; set; }
        /// <summary>
        /// The initializers create both link lists empty, so every derived type starts with them
        /// non-null.
        /// </summary>
        public IList<SyncItemModel<AchItemLinkedModel>> AchLinks { get; set; } = new List<SyncItemModel<AchItemLinkedModel>>();
        public IList<SyncItemModel<IndItemLinkedModel>> IndLinks { get; set; } = new List<SyncItemModel<IndItemLinkedModel>>();
    }
}
