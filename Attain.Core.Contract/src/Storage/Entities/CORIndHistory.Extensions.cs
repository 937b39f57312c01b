/*
 * Turns one individual history snapshot into per-field change entries by comparing it with the
 * previous snapshot over a fixed list of eight name, status and type fields. Values are read by
 * field name through Utils.GetPropValue and rendered through Utils.GetEntryValue with the supplied
 * status and type lists, while getName supplies the modifier's display name. Unlike the
 * achievement version, these entries carry no history id, version, raw value id or approve flag.
 */
using Attain.Contract.Models;
using Attain.Core.Contract.Misc;
using System;
using System.Collections.Generic;

namespace Attain.Storage.Entities
{
    public static class CORIndHistoryExtensions
    {
        public static IEnumerable<CoreItemHistoryModel> ToModel(this CORIndHistory ind, CORIndHistory prevInd,
            ICollection<StaItemModel> statuses, ICollection<TypItemModel> types, Func<int, string> getName)
        {
            if (ind == null)
            {
                return null;
            }

            var models = new List<CoreItemHistoryModel>();

            // A name added here joins both the comparison and the first-snapshot listing; each
            // name is passed to Utils.GetPropValue, Utils.FieldNameToTitle and
            // Utils.GetEntryValue.
            var fields = new List<string>()
            {
                "FirstName",
                "MiddleName",
                "LastName",
                "PreferredName",
                "Prefix",
                "Suffix",
                "StatusId",
                "TypeId"
            };

            // With a previous snapshot, only differing fields are emitted, with Created false;
            // without one, all eight fields are emitted with Created true.
            if (prevInd != null)
            {
                foreach (var fieldName in fields)
                {
                    var val = Utils.GetPropValue(ind, fieldName);
                    var prevVal = Utils.GetPropValue(prevInd, fieldName);

                    // Two nulls count as unchanged, and a null on only one side counts as changed.
                    // Example: LastName "Lee" to "Li" yields one entry, while StatusId 2 to 2
                    // yields none.
                    if (((prevVal != null && val != null && !val.Equals(prevVal)) ||
                        (prevVal != null && val == null) ||
                        (prevVal == null && val != null)))
                    {
                        models.Add(new CoreItemHistoryModel
                        {
                            TableName = nameof(CORIndHistory),
                            ChangedBy = ind.ModifiedBy,
                            ChangedAt = ind.ModifiedAt,
                            NameChangedBy = getName.Invoke(ind.ModifiedBy),
                            FieldName = fieldName,
                            FieldTitle = Utils.FieldNameToTitle(fieldName),
                            NewValue = Utils.GetEntryValue(fieldName, val, statuses, types),
                            Created = false,
                            Category = "Individual",
                            Hidden = ind.Hidden
                        });
                    }
                }
            }
            else
            {
                // A null ind has already returned null, so this first-snapshot branch always
                // yields exactly eight entries, including those whose value is null.
                foreach (var fieldName in fields)
                {
                    var val = Utils.GetPropValue(ind, fieldName);
                    models.Add(new CoreItemHistoryModel
                    {
                        TableName = nameof(CORIndHistory),
                        ChangedBy = ind.ModifiedBy,
                        ChangedAt = ind.ModifiedAt,
                        NameChangedBy = getName.Invoke(ind.ModifiedBy),
                        FieldName = fieldName,
                        FieldTitle = Utils.FieldNameToTitle(fieldName),
                        NewValue = Utils.GetEntryValue(fieldName, val, statuses, types),
                        Created = true,
                        Category = "Individual",
                        Hidden = ind.Hidden
                    });
                }
            }

            return models;
        }
    }
}
