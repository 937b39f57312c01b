/*
 * Builds the history entry for one achievement-to-individual link snapshot, reported as an "Owner"
 * field change in the "Linked Individuals" category. Display names come from the supplied
 * dictionaries: inds maps individual ids to names, and modifiedByAccs maps the ModifiedBy id to
 * the modifier's name. A non-null snapshot always yields exactly one entry.
 */
using Attain.Contract.Models;
using Attain.Storage.Contract;
using System.Collections.Generic;

namespace Attain.Storage.Entities
{
    public static class CORAchToIndHistoryExtensions
    {
        /// <summary>
        /// Both dictionaries must contain the IndId and ModifiedBy keys used here, because the
        /// Dictionary indexer throws KeyNotFoundException for a missing key. A null name value
        /// becomes an empty string.
        /// </summary>
        public static IEnumerable<CoreItemHistoryModel> ToModel(this CORAchToIndHistory a2i, CORAchToIndHistory prevA2i,
            Dictionary<int, string> inds, Dictionary<int, string> modifiedByAccs)
        {
            if (a2i == null)
            {
                return null;
            }

            var models = new List<CoreItemHistoryModel>();

            if (prevA2i != null)
            {
                // With a previous snapshot, the Created, Deleted and Transferred flags follow the
                // row's ChangeType.
                var history = new CoreItemHistoryModel
                {
                    TableName = nameof(CORAchToIndHistory),
                    ChangedAt = a2i.ModifiedAt,
                    ChangedBy = a2i.ModifiedBy,
                    NameChangedBy = modifiedByAccs[a2i.ModifiedBy],
                    FieldName = "Owner".Replace(" ", ""),
                    FieldTitle = "Owner",
                    NewValue = inds[a2i.IndId] ?? "",
                    NewValueId = a2i.IndId.ToString(),
                    Created = a2i.ChangeType == ChangeType.Created,
                    Deleted = a2i.ChangeType == ChangeType.Deleted,
                    Transferred = a2i.ChangeType == ChangeType.Transferred,
                    Category = "Linked Individuals",
                    Hidden = a2i.Hidden,
                };

                // OldValue is filled only when the previous snapshot is the same link row, matched
                // by Id; otherwise it stays unset.
                if (prevA2i.Id == a2i.Id)
                {
                    history.OldValue = inds[prevA2i.IndId] ?? "";
                }

                models.Add(history);
            }
            else
            {
                // Without a previous snapshot, the entry is always reported as a creation,
                // whatever the row's ChangeType.
                models.Add(new CoreItemHistoryModel
                {
                    TableName = nameof(CORAchToIndHistory),
                    ChangedAt = a2i.ModifiedAt,
                    ChangedBy = a2i.ModifiedBy,
                    NameChangedBy = modifiedByAccs[a2i.ModifiedBy],
                    FieldName = "Owner".Replace(" ", ""),
                    FieldTitle = "Owner",
                    NewValue = inds[a2i.IndId] ?? "",
                    NewValueId = a2i.IndId.ToString(),
                    Created = true,
                    Deleted = false,
                    Transferred = false,
                    Category = "Linked Individuals",
                    Hidden = a2i.Hidden,
                });
            }
            return models;
        }
    }
}
