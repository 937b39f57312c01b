/*
 * Display and change-detection helpers for IndItemModel. GetTitle picks the display name, which
 * ToItemWithColorModel reuses in a summary with a colour. DetectChanges reports title and status
 * changes, plus department when both items are IndModel.
 */
namespace Attain.Contract.Models;

public static class IndItemModelExtensions {
    /// <summary>
    /// A blank PreferredName falls back to "First Last"; a null part leaves a stray space, as in "
    /// Smith".
    /// </summary>
    public static string GetTitle(this IndItemModel ind) {
        if(string.IsNullOrWhiteSpace(ind.PreferredName)) return $"{ind.FirstName} {ind.LastName}";
        else return ind.PreferredName;
    }

    /// <summary>
    /// No status gives a null colour; an inactive status gives the status's own colour. An active
    /// status gives "orange" only when a LinkedAccount exists with a non-zero AccId and Active
    /// false, and null otherwise, including when there is no linked account.
    /// </summary>
    public static IndWithInfoModel ToItemWithColorModel(this IndItemModel ind) {
        return new IndWithInfoModel {
            Id = ind.Id,
            Title = GetTitle(ind),
            Color = ind.Status?.Active ?? false ? (ind.Status!.Active ? (ind.LinkedAccount?.AccId != default(int) && ind.LinkedAccount?.Active == false ? "orange" : null) : null) : ind.Status?.Color,
            LastName = ind.LastName,
            Active = ind.Status?.Active ?? false
        };
    }

    public static IList<UpdateChangeModel> DetectChanges(
        this IndItemModel source,
        IndItemModel updatedItem
    ) {
        var changes = new List<UpdateChangeModel>();

        // A null edited item yields no changes; source is not checked.
        if(updatedItem == null) return changes;

        if(source.Title != updatedItem.Title) {
            changes.Add(new UpdateChangeModel {
                FieldName = "Title",
                OldValue = source.Title,
                NewValue = updatedItem.Title
            });
        }

        if(source.Status.Id != updatedItem.Status.Id) {
            changes.Add(new UpdateChangeModel {
                FieldName = "StatusId",
                FieldTitle = "Status",
                OldValue = source.Status.Title,
                NewValue = updatedItem.Status.Title,
                OldValueRef = source.Status.InternalRef,
                NewValueRef = updatedItem.Status.InternalRef
            });
        }

        // Department is compared by Id only when both items are IndModel, with Department required
        // on both. The Ids become the string references.
        if(source is IndModel && updatedItem is IndModel) {
            var sourceIndModel = source as IndModel;

            if(sourceIndModel.Department.Id != (updatedItem as IndModel).Department.Id) {
                changes.Add(new UpdateChangeModel {
                    FieldName = "Department",
                    OldValue = sourceIndModel.Department.Title,
                    NewValue = (updatedItem as IndModel).Department.Title,
                    OldValueRef = sourceIndModel.Department.Id.ToString(),
                    NewValueRef = (updatedItem as IndModel).Department.Id.ToString()
                });
            }
        }

        return changes;
    }
}
