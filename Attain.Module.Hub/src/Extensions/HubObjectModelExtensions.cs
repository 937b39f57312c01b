/*
 * Compares two HubObjectModel snapshots field by field and returns one UpdateChangeModel per
 * difference, each holding the field name and the old and new values as text. The fixed properties
 * are checked first in a set order, then the SynchronizedFields collection, whose entries are
 * matched by Name. An entry missing on one side counts as the empty string, so a synchronized
 * field that appears or disappears is reported as a change from or to "". If nothing differs, the
 * list comes back empty.
 */
using Attain.Contract.Models;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Attain.Module.Hub.Extensions
{
    public static class HubObjectModelExtensions
    {
        /// <summary>
        /// Both arguments are dereferenced without a null check, so neither may be null; the order
        /// of entries in the result follows the order of the checks below.
        /// </summary>
        public static IList<UpdateChangeModel> DetectChanges(this HubObjectModel source, HubObjectModel updatedItem)
        {
            var changes = new List<UpdateChangeModel>();

            if (source.Title != updatedItem.Title)
                changes.Add(new UpdateChangeModel
                {
                    FieldName = "Title",
                    OldValue = source.Title,
                    NewValue = updatedItem.Title
                });

            if (source.Url != updatedItem.Url)
                changes.Add(new UpdateChangeModel
                {
                    FieldName = "Url",
                    OldValue = source.Url,
                    NewValue = updatedItem.Url
                });

            // The comparison uses the full value, but the text keeps only the date, formatted with
            // the current UI culture, whose date separator replaces each "/".
            if (source.CreatedAt != updatedItem.CreatedAt)
                changes.Add(new UpdateChangeModel
                {
                    FieldName = "CreatedAt",
                    OldValue = source.CreatedAt.ToString("MM/dd/yyyy", CultureInfo.CurrentUICulture),
                    NewValue = updatedItem.CreatedAt.ToString("MM/dd/yyyy", CultureInfo.CurrentUICulture)
                });

            if (source.CreatedBy != updatedItem.CreatedBy)
                changes.Add(new UpdateChangeModel
                {
                    FieldName = "CreatedBy",
                    OldValue = source.CreatedBy,
                    NewValue = updatedItem.CreatedBy
                });

            if (source.SourceRef != updatedItem.SourceRef)
                changes.Add(new UpdateChangeModel
                {
                    FieldName = "SourceRef",
                    OldValue = source.SourceRef,
                    NewValue = updatedItem.SourceRef
                });

            if (source.AchId != updatedItem.AchId)
                changes.Add(new UpdateChangeModel
                {
                    FieldName = "AchId",
                    OldValue = source.AchId.ToString(),
                    NewValue = updatedItem.AchId.ToString()
                });

            if (source.Type != updatedItem.Type)
                changes.Add(new UpdateChangeModel
                {
                    FieldName = "Type",
                    OldValue = source.Type,
                    NewValue = updatedItem.Type
                });

            if (source.Icon != updatedItem.Icon)
                changes.Add(new UpdateChangeModel
                {
                    FieldName = "Icon",
                    OldValue = source.Icon,
                    NewValue = updatedItem.Icon
                });

            if (source.Subtitle != updatedItem.Subtitle)
                changes.Add(new UpdateChangeModel
                {
                    FieldName = "Subtitle",
                    OldValue = source.Subtitle,
                    NewValue = updatedItem.Subtitle
                });

            // Rendered with the invariant culture so the stored text does not depend on the
            // server's locale.
            if (source.Warning != updatedItem.Warning)
                changes.Add(new UpdateChangeModel
                {
                    FieldName = "Warning",
                    OldValue = source.Warning.ToString(CultureInfo.InvariantCulture),
                    NewValue = updatedItem.Warning.ToString(CultureInfo.InvariantCulture)
                });

            if (source.System != updatedItem.System)
                changes.Add(new UpdateChangeModel
                {
                    FieldName = "System",
                    OldValue = source.System,
                    NewValue = updatedItem.System
                });

            if (source.State != updatedItem.State)
                changes.Add(new UpdateChangeModel
                {
                    FieldName = "State",
                    OldValue = source.State,
                    NewValue = updatedItem.State
                });

            // A null collection makes the comparison null, which is not greater than zero, so both
            // null and empty go to the else branch.
            if (updatedItem.SynchronizedFields?.Count() > 0)
            {
                foreach (var field in updatedItem.SynchronizedFields)
                {
                    // Looks up the source entry with the same Name and takes the first match. A
                    // missing source collection or a missing name yields "", so source lacking
                    // "Owner" and updated holding Owner="A" gives a change from "" to "A".
                    var oldValue = source.SynchronizedFields?.FirstOrDefault(x => x.Name == field.Name)?.Value ?? "";

                    if (oldValue != field.Value)
                    {
                        changes.Add(new UpdateChangeModel
                        {
                            FieldName = field.Name,
                            OldValue = oldValue,
                            NewValue = field.Value
                        });
                    }
                }

                if (source.SynchronizedFields != null)
                {
                    // Reports source entries whose Name no longer appears in the updated
                    // collection as cleared to "". Entries that were already empty are skipped,
                    // since "" to "" is no change.
                    foreach (var field in source.SynchronizedFields.Where(x => !updatedItem.SynchronizedFields.Any(y => y.Name == x.Name) && x.Value != ""))
                    {
                        changes.Add(new UpdateChangeModel
                        {
                            FieldName = field.Name,
                            OldValue = field.Value,
                            NewValue = ""
                        });
                    }
                }
            }
            else
            {
                // With no synchronized fields in the update, every non-empty source field is
                // reported as cleared.
                if (source.SynchronizedFields?.Count() > 0)
                {
                    foreach (var field in source.SynchronizedFields)
                    {
                        var newValue = "";

                        // newValue is always "" here, so this test only skips source fields that
                        // were already empty.
                        if (newValue != field.Value)
                        {
                            changes.Add(new UpdateChangeModel
                            {
                                FieldName = field.Name,
                                OldValue = field.Value,
                                NewValue = newValue
                            });
                        }
                    }
                }
            }

            return changes;
        }
    }
}
