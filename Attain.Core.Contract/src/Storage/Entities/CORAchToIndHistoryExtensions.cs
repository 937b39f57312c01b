/*
 * Produces the change-history entries for one saved version of an Ach-to-individual link and
 * compares it with the previous version to flag creation, deletion or transfer. A local helper
 * builds each entry and appends it to the list that is returned. Only the Owner field is emitted,
 * so a non-null record always gives exactly one entry. Both dictionaries must contain the ids
 * used, because plain indexing throws KeyNotFoundException on a missing key.
 */
using Attain.Contract.Models;
using Attain.Storage.Contract;
using System;
using System.Collections.Generic;

namespace Attain.Storage.Entities
{
    public static class CORAchToIndHistoryExtensions
    {
        public static IEnumerable<CoreItemHistoryModel> ToModel(this CORAchToIndHistory a2i, CORAchToIndHistory prevA2i, Dictionary<int, string> inds, Dictionary<int, string> modifiedByAccs)
        {
            if (a2i == null) return null;

            var forMap = new List<CoreItemHistoryModel>();
            // Captures a2i, prevA2i and both dictionaries. FieldName is the title with spaces
            // removed, so "Owner" stays "Owner". Created is true whenever there is no previous
            // version, whatever ChangeType holds, while Deleted and Transferred need a previous
            // version.
            void add(string fieldName, string entry)
            {
                CoreItemHistoryModel historyModel = new CoreItemHistoryModel
                {
                    TableName = "CORAchToIndHistory",
                    ChangedAt = a2i.ModifiedAt,
                    ChangedBy = a2i.ModifiedBy,
                    NameChangedBy = modifiedByAccs[a2i.ModifiedBy],
                    FieldName = fieldName.Replace(" ", ""),
                    FieldTitle = fieldName,
                    NewValue = entry ?? "",
                    NewValueId = a2i.IndId.ToString(),
                    Created = prevA2i == null || a2i.ChangeType == ChangeType.I,
                    Deleted = prevA2i != null && a2i.ChangeType == ChangeType.D,
                    Transferred = prevA2i != null && a2i.ChangeType == ChangeType.U,
                    Category = "Linked Individuals",
                    Hidden = a2i.Hidden
                };
                // OldValue is set only when the previous record has the same Id, i.e. it is an
                // earlier version of the same link. Otherwise OldValue keeps its default.
                if (prevA2i != null && prevA2i.Id == a2i.Id)
                {
                    historyModel.OldValue = inds[prevA2i.IndId] ?? "";
                }
                forMap.Add(historyModel);
            }

            add("Owner", inds[a2i.IndId]);

            return forMap;
        }
    }
}
