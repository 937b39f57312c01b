/*
 * Builds change entries for field updates: each helper returns null when the stored and incoming
 * values match, or else a named entry with old and new values, and Collect drops the nulls.
 */
using Attain.Contract.Models;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Attain.Storage.Entities;

public static class UpdateChangeDetection
{
  public static bool SameText(string? stored, string? incoming)
  {
    // Null counts as empty and both sides are trimmed before a case-sensitive compare, so "Abc "
    // equals "Abc" but not "abc".
    return string.Equals((stored ?? string.Empty).Trim(), (incoming ?? string.Empty).Trim(), StringComparison.Ordinal);
  }

  public static UpdateChangeModel? TextChange(string field, string? stored, string? incoming)
  {
    if (SameText(stored, incoming))
      return null;

    return new UpdateChangeModel
    {
      FieldName = field,
      OldValue = stored,
      NewValue = incoming
    };
  }

  public static UpdateChangeModel? DateChange(string field, DateTime stored, DateTime? incoming)
  {
    // A null incoming value means the field was not supplied, so no change is reported.
    if (!incoming.HasValue)
      return null;

    var incomingValue = incoming.Value;
    // Compares ticks only, so values with the same ticks but a different Kind count as unchanged;
    // changes are written in round-trip "O" format.
    if (incomingValue.Ticks == stored.Ticks)
      return null;

    return new UpdateChangeModel
    {
      FieldName = field,
      OldValue = stored.ToString("O"),
      NewValue = incomingValue.ToString("O")
    };
  }

  public static UpdateChangeModel? IdChange(string field, int stored, int? incoming)
  {
    if (!incoming.HasValue)
      return null;

    var incomingValue = incoming.Value;
    if (incomingValue == stored)
      return null;

    return new UpdateChangeModel
    {
      FieldName = field,
      OldValue = stored.ToString(),
      NewValue = incomingValue.ToString()
    };
  }

  public static IList<UpdateChangeModel> Collect(params UpdateChangeModel?[] changes)
  {
    return changes.Where(c => c != null).Select(c => c!).ToList();
  }
}
