/*
 * Turns one saved individual history version into per-field change entries for a fixed set of
 * properties, each read by name through Utils.GetPropValue. With a previous version, only the
 * fields whose values differ are reported. Without one, every listed field is reported as created.
 * GetEntryValue renders each value using the supplied status and type lists, and getName resolves
 * the modifying user.
 */
using Attain.Contract.Models;
using Attain.Core.Contract.Misc;
using Attain.Core.Contract.Utility;
using System;
using System.Collections.Generic;

namespace Attain.Storage.Entities
{
    public static class CORIndHistoryExtensions
    {
        public static IEnumerable<CoreItemHistoryModel> ToModel(
            this CORIndHistory ind,
            CORIndHistory prevInd,
            ICollection<StaItemModel> statuses,
            ICollection<TypItemModel> types,
            Func<int, string> getName)
        {
            if (ind == null) return null;

            var changeList = new List<CoreItemHistoryModel>();
            // The order of this list is the order of the returned entries. A property is tracked
            // just by adding its name here, provided the history type has it.
            var propNames = new List<string> { "FirstName", "MiddleName", "LastName", "PreferredName", "Prefix", "Suffix", "StatusId", "TypeId" };

            if (prevInd != null)
            {
                foreach (var name in propNames)
                {
                    var currVal = Utils.GetPropValue(ind, name);
                    var prevVal = Utils.GetPropValue(prevInd, name);

                    // A field counts as changed when exactly one of the two values is null, or
                    // when both are non-null and not Equal; two nulls count as unchanged. For
                    // example, StatusId moving from 2 to 3 gives one entry. No OldValue is
                    // recorded.
                    if ((prevVal != null && currVal != null && !currVal.Equals(prevVal)) || (prevVal != null && currVal == null) || (prevVal == null && currVal != null))
                    {
                        changeList.Add(new CoreItemHistoryModel
                        {
                            TableName = "CORIndHistory",
                            ChangedBy = ind.ModifiedBy,
                            ChangedAt = ind.ModifiedAt,
                            NameChangedBy = getName(ind.ModifiedBy),
                            FieldName = name,
                            FieldTitle = Utils.FieldNameToTitle(name),
                            NewValue = Utils.GetEntryValue(name, currVal, statuses, types),
                            Created = false,
                            Category = "Individual",
                            Hidden = ind.Hidden,
                        });
                    }
                }
            }
            else
            {
                // First version: one entry per listed field, including fields whose value is null,
                // all with Created set to true.
                foreach (string name in propNames)
                {
                    var val = Utils.GetPropValue(ind, name);
                    changeList.Add(new CoreItemHistoryModel
                    {
                        TableName = "CORIndHistory",
                        ChangedBy = ind.ModifiedBy,
                        ChangedAt = ind.ModifiedAt,
                        NameChangedBy = getName(ind.ModifiedBy),
                        FieldName = name,
                        FieldTitle = Utils.FieldNameToTitle(name),
                        NewValue = Utils.GetEntryValue(name, val, statuses, types),
                        Created = true,
                        Category = "Individual",
                        Hidden = ind.Hidden,
                    });
                }
            }

            return changeList;
        }
    }
}
