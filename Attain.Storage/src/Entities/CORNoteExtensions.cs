/*
 * Lists which of a note's title and description differ from the incoming title and text, with null
 * and blank treated as equal.
 */
using Attain.Contract.Models;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;

#pragma warning disable CS8629
namespace Attain.Storage.Entities;

public static class CORNoteExtensions
{
  public static IList<UpdateChangeModel> DetectChanges(this CORNote note, string? title, string? text)
  {
    return UpdateChangeDetection.Collect(
      UpdateChangeDetection.TextChange("Title", note.Title, title),
      UpdateChangeDetection.TextChange("Description", note.Description, text));
  }
}
