/*
 * Turns one history row of a link between two individuals into a history entry seen from one side
 * of that link. The caller passes the individual whose history is shown, the previous row, and
 * dictionaries that map ids to names for individuals and for the modifying accounts. Both
 * dictionaries are read with the indexer, so an id that is not in them throws
 * KeyNotFoundException. When there is a previous row, the row's change type sets the created,
 * deleted and transferred flags. Without a previous row, the entry always counts as a creation.
 */
using Attain.Contract.Models;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Security.Claims;

namespace Attain.Storage.Entities
{
    public static class CORIndToIndHistoryExtensions
    {
        public static IEnumerable<CoreItemHistoryModel> ToModel(this CORIndToIndHistory i2i, int indId, CORIndToIndHistory? prevI2i, Dictionary<int,string> inds, Dictionary<int, string> modifiedByAccs)
        {
      // A null row returns null rather than an empty sequence, so callers must check for null
      // before they enumerate.
      if (i2i == null) return null;
      List<CoreItemHistoryModel> his = new List<CoreItemHistoryModel>();
      // If indId is the child, the other side is the parent and is shown as its Manager. Otherwise
      // the child is shown as a Direct Report.
      var linkIndId = (indId == i2i.ChildId) ? i2i.ParentId : i2i.ChildId;
      // FieldName is this title with its spaces removed, so "Direct Report" becomes
      // "DirectReport".
      var title = indId == i2i.ChildId ? "Manager" : "Direct Report";
      if (prevI2i != null)
      {
        var h = new CoreItemHistoryModel()
        {
          TableName = nameof(CORIndToIndHistory),
          ChangedAt = i2i.ModifiedAt,
          ChangedBy = i2i.ModifiedBy,
          NameChangedBy = modifiedByAccs[i2i.ModifiedBy],
          FieldName = title.Replace(" ", ""),
          FieldTitle = title,
          NewValue = inds[linkIndId] ?? "",
          NewValueId = linkIndId.ToString(),
          Created = i2i.ChangeType == ChangeType.I,
          Deleted = i2i.ChangeType == ChangeType.D,
          Transferred = i2i.ChangeType == ChangeType.U,
          Category = "Linked Individuals",
          Hidden = i2i.Hidden
        };

        // OldValue is set only when the previous row has the same Id. For example, seen from
        // parent 5, an earlier version with child 7 gives the old value, and the current child 9
        // gives the new value.
        if (prevI2i.Id == i2i.Id)
        {
          var linkIndId2 = (indId == prevI2i.ChildId) ? prevI2i.ParentId : prevI2i.ChildId;
          h.OldValue = inds[linkIndId2] ?? "";
        }

        his.Add(h);
      }
      else
      {
        his.Add(new CoreItemHistoryModel()
        {
          TableName = nameof(CORIndToIndHistory),
          ChangedAt = i2i.ModifiedAt,
          ChangedBy = i2i.ModifiedBy,
          NameChangedBy = modifiedByAccs[i2i.ModifiedBy],
          FieldName = title.Replace(" ", ""),
          FieldTitle = title,
          NewValue = inds[linkIndId] ?? "",
          NewValueId = linkIndId.ToString(),
          Created = true,
          Deleted = false,
          Transferred = false,
          Category = "Linked Individuals",
          Hidden = i2i.Hidden
        });
      }
      return his;

        }
    }
}
