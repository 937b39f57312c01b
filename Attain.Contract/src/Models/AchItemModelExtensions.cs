/*
 * Compares a stored achievement item with its edited copy and returns one UpdateChangeModel per
 * differing field, or an empty list. The fields checked are title, deliverables text, start, end
 * and next dates, status, item type and completion. Status and type are compared by Id but
 * reported by title and reference. Neither argument is null-checked, and Status, ItemType and
 * Deliverables must be non-null on both.
 */
namespace Attain.Contract.Models;

public static class AchItemModelExtensions
{
    public static IList<UpdateChangeModel> DetectChanges(
        this AchItemModel source,
        AchItemModel updatedItem
    )
    {
        var changes = new List<UpdateChangeModel>();

        // Plain string comparison, so changes in case or whitespace alone are reported.
        if (source.Title != updatedItem.Title)
        {
            changes.Add(new UpdateChangeModel
            {
                FieldName = "Title",
                OldValue = source.Title,
                NewValue = updatedItem.Title
            });
        }

        // Deliverables are flattened to one string of lowercased conjunction plus description. For
        // example, And/"Ship" and Or/"Test" give "and Ship or Test", so reordering deliverables
        // also counts as a change. The entry reports the Description properties, not this joined
        // text.
        var sourceDesc = string.Join(" ", source.Deliverables.Select(x => x.Conjunction.ToString().ToLower() + " " + x.Description));
        var updatedItemDesc = string.Join(" ", updatedItem.Deliverables.Select(x => x.Conjunction.ToString().ToLower() + " " + x.Description));

        if (sourceDesc != updatedItemDesc)
        {
            changes.Add(new UpdateChangeModel
            {
                FieldName = "Description",
                OldValue = source.Description,
                NewValue = updatedItem.Description
            });
        }

        // A null on one side counts as a change and renders as null. In "MM/dd/yyyy" the "/" is
        // replaced by the CurrentUICulture date separator.
        if (source.StartDate != updatedItem.StartDate)
        {
            changes.Add(new UpdateChangeModel
            {
                FieldName = "StartDate",
                OldValue = source.StartDate?.ToString("MM/dd/yyyy", System.Globalization.CultureInfo.CurrentUICulture),
                NewValue = updatedItem.StartDate?.ToString("MM/dd/yyyy", System.Globalization.CultureInfo.CurrentUICulture)
            });
        }

        if (source.EndDate != updatedItem.EndDate)
        {
            changes.Add(new UpdateChangeModel
            {
                FieldName = "EndDate",
                OldValue = source.EndDate?.ToString("MM/dd/yyyy", System.Globalization.CultureInfo.CurrentUICulture),
                NewValue = updatedItem.EndDate?.ToString("MM/dd/yyyy", System.Globalization.CultureInfo.CurrentUICulture)
            });
        }

        if (source.NextDate != updatedItem.NextDate)
        {
            changes.Add(new UpdateChangeModel
            {
                FieldName = "NextDate",
                OldValue = source.NextDate?.ToString("MM/dd/yyyy", System.Globalization.CultureInfo.CurrentUICulture),
                NewValue = updatedItem.NextDate?.ToString("MM/dd/yyyy", System.Globalization.CultureInfo.CurrentUICulture)
            });
        }

        // Title is the readable value for display and InternalRef the machine reference.
        if (source.Status.Id != updatedItem.Status.Id)
        {
            changes.Add(new UpdateChangeModel
            {
                FieldName = "StatusId",
                FieldTitle = "Status",
                OldValue = source.Status.Title,
                NewValue = updatedItem.Status.Title,
                OldValueRef = source.Status.InternalRef,
                NewValueRef = updatedItem.Status.InternalRef
            });
        }

        // Unlike status, the references here come from InternalId.
        if (source.ItemType.Id != updatedItem.ItemType.Id)
        {
            changes.Add(new UpdateChangeModel
            {
                FieldName = "TypeId",
                FieldTitle = "Item Type",
                OldValue = source.ItemType.Title,
                NewValue = updatedItem.ItemType.Title,
                OldValueRef = source.ItemType.InternalId,
                NewValueRef = updatedItem.ItemType.InternalId
            });
        }

        if (source.Complete != updatedItem.Complete)
        {
            changes.Add(new UpdateChangeModel
            {
                FieldName = "Complete",
                OldValue = source.Complete.ToString(),
                NewValue = updatedItem.Complete.ToString()
            });
        }

        return changes;
    }
}
