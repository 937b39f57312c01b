/*
 * Expands one organisation history row into three history entries: title, status id and type id.
 * Each entry carries the row's modifier, time and hidden flag. Field name and field title both use
 * the property name. Status and type carry their raw ids as text, not resolved titles. getName is
 * called once per entry, so three times per row.
 */
using Attain.Contract.Models;
using Attain.Storage.Entities;
using System;
using System.Collections.Generic;

namespace Attain.Storage.Entities
{
  public static class COROrgHistoryExtensions
  {
    public static IEnumerable<CoreItemHistoryModel> ToModelCollection(this COROrgHistory org, Func<int, string> getName)
    {
      // A null row returns null, not an empty list, so callers that flatten many rows must skip
      // nulls.
      if (org == null) return null;
      var list = new List<CoreItemHistoryModel>();
      list.Add(new CoreItemHistoryModel()
      {
        TableName = nameof(COROrgHistory),
        ChangedBy = org.ModifiedBy,
        ChangedAt = org.ModifiedAt,
        NameChangedBy = getName(org.ModifiedBy),
        FieldName = nameof(org.Title),
        FieldTitle = nameof(org.Title),
        NewValue = org.Title,
        Hidden = org.Hidden
      });
      list.Add(new CoreItemHistoryModel()
      {
        TableName = nameof(COROrgHistory),
        ChangedBy = org.ModifiedBy,
        ChangedAt = org.ModifiedAt,
        NameChangedBy = getName(org.ModifiedBy),
        FieldName = nameof(org.StatusId),
        FieldTitle = nameof(org.StatusId),
        NewValue = org.StatusId.ToString(),
        Hidden = org.Hidden
      });
      list.Add(new CoreItemHistoryModel()
      {
        TableName = nameof(COROrgHistory),
        ChangedBy = org.ModifiedBy,
        ChangedAt = org.ModifiedAt,
        NameChangedBy = getName(org.ModifiedBy),
        FieldName = nameof(org.TypeId),
        FieldTitle = nameof(org.TypeId),
        NewValue = org.TypeId.ToString(),
        Hidden = org.Hidden
      });
      return list;
    }
  }
}
