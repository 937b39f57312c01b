/*
 * Turns one achievement history snapshot into per-field change entries for a history view by
 * comparing it with the previous snapshot. The caller supplies the field names to inspect, the
 * status and type lists used to render values, and a function that maps a modifier id to a display
 * name. Each entry is stamped with the snapshot's history id, version, modifier, timestamp, hidden
 * flag and approve flag.
 */
using Attain.Contract.Models;
using Attain.Core.Contract.Misc;
using System;
using System.Collections.Generic;

namespace Attain.Storage.Entities
{
    public static class CORAchHistoryExtensions
    {
        /// <summary>
        /// Returns null for a null snapshot and otherwise a list, which may be empty. Each name in
        /// fields is read from both snapshots through Utils.GetPropValue.
        /// </summary>
        public static IEnumerable<CoreItemHistoryModel> ToModel(this CORAchHistory ach, CORAchHistory prevAch,
            ICollection<StaItemModel> statuses, ICollection<TypItemModel> types, Func<int, string> getName, ICollection<string> fields)
        {
            if (ach == null)
            {
                return null;
            }

            var models = new List<CoreItemHistoryModel>();

            // With a previous snapshot, only changed fields produce entries, marked Created false.
            // Without one, every listed field produces an entry marked Created true, including
            // fields whose value is null.
            if (prevAch != null)
            {
                foreach (var fieldName in fields)
                {
                    var historyId = ach.HistoryId;
                    var val = Utils.GetPropValue(ach, fieldName);
                    var prevVal = Utils.GetPropValue(prevAch, fieldName);

                    // A field counts as changed when exactly one side is null, or when both are
                    // non-null and not Equal; two nulls mean unchanged. Example: prev 3 and val 3
                    // give no entry, while prev null and val 5 give one entry with NewValueId "5".
                    if (((prevVal != null && val != null && !val.Equals(prevVal)) ||
                        (prevVal != null && val == null) ||
                        (prevVal == null && val != null)))
                    {
                        models.Add(new CoreItemHistoryModel
                        {
                            HistoryId = historyId,
                            Version = ach.Version,
                            TableName = nameof(CORAchHistory),
                            ChangedBy = ach.ModifiedBy,
                            ChangedAt = ach.ModifiedAt,
                            NameChangedBy = getName.Invoke(ach.ModifiedBy),
                            FieldName = fieldName,
                            FieldTitle = Utils.FieldNameToTitle(fieldName),
                            NewValue = Utils.GetEntryValue(fieldName, val, statuses, types),
                            NewValueId = val != null ? val.ToString() : null,
                            Created = false,
                            Category = "Achievement",
                            Hidden = ach.Hidden,
                            Approve = ach.Approve
                        });
                    }
                }
            }
            else
            {
                // getName is invoked once for each emitted entry, so a first snapshot with n
                // fields calls it n times.
                foreach (var fieldName in fields)
                {
                    var historyId = ach.HistoryId;
                    var val = Utils.GetPropValue(ach, fieldName);
                    models.Add(new CoreItemHistoryModel
                    {
                        HistoryId = historyId,
                        Version = ach.Version,
                        TableName = nameof(CORAchHistory),
                        ChangedBy = ach.ModifiedBy,
                        ChangedAt = ach.ModifiedAt,
                        NameChangedBy = getName.Invoke(ach.ModifiedBy),
                        FieldName = fieldName,
                        FieldTitle = Utils.FieldNameToTitle(fieldName),
                        NewValue = Utils.GetEntryValue(fieldName, val, statuses, types),
                        NewValueId = val != null ? val.ToString() : null,
                        Created = true,
                        Category = "Achievement",
                        Hidden = ach.Hidden,
                        Approve = ach.Approve
                    });
                }
            }

            return models;
        }
    }
}
