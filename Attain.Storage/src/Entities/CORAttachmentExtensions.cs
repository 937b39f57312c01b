/*
 * Lists which of an attachment's title and link differ from the incoming values, comparing trimmed
 * text, and returns one change entry per difference.
 */
using Attain.Contract.Models;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;


#pragma warning disable CS8601, CS8629
namespace Attain.Storage.Entities;

public static class CORAttachmentExtensions
{
  public static IList<UpdateChangeModel> DetectChanges(this CORAttachment hyperlink, string title, string url)
  {
    return UpdateChangeDetection.Collect(
      UpdateChangeDetection.TextChange("Title", hyperlink.Title, title),
      UpdateChangeDetection.TextChange("Link", hyperlink.Link, url));
  }
}
