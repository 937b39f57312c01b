/*
 * Compares a stored note with an edited note item and returns the field changes. Only Description
 * is checked against the item's Text, so the list is either empty or holds one entry with the old
 * and new values.
 */
using System.Collections.Generic;
using Attain.Contract.Models;

namespace Attain.Storage.Entities
{
    public static class CORNoteExtensions
    {
        public static IList<UpdateChangeModel> DetectChanges(this CORNote sourceEntity, NoteItemModel updatedItem)
        {
            var result = new List<UpdateChangeModel>();
            // Description
            if (sourceEntity.Description != updatedItem.Text)
            {
                result.Add(new UpdateChangeModel()
                {
                    FieldName = "Description",
                    OldValue = sourceEntity.Description,
                    NewValue = updatedItem.Text
                });
            }

            return result;
        }
    }
}
