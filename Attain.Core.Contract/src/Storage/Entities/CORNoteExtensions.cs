/*
 * Maps a note entity to three model shapes: list item, full model, and model with attachment. All
 * three use the same field rules. The note type's internal ref decides which stored field becomes
 * the title and which the text. A missing type falls back to id 0, the "Achievement Note" title
 * and internal id "nch". The author name comes from E2M.GetNoteAuthorName, given the database
 * context, the modifier and the proxy id. CreatedAt holds the modification time, and Created is
 * true only when the creation and modification times are equal.
 */
using Attain.Contract.Models;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Attain.Storage;
using System;

namespace Attain.Storage.Entities
{
    public static class CORNoteExtensions
  {
    /// <summary>
    /// For type "nct", the stored fields swap: Description becomes the title and Title becomes the
    /// text. For "nml", Description is the title and the text is a fixed placeholder, so email
    /// bodies are not returned. Any other type, or no type, keeps Title and Description as they
    /// are.
    /// </summary>
    public static NoteItemModel ToItemModel(this CORNote corNot, AttainDbContext db)
    {
      return new NoteItemModel
      {
        Id = corNot.Id,
        Title = corNot.Type?.InternalRef == "nct" ? corNot.Description :
            corNot.Type?.InternalRef == "nml" ? corNot.Description :
            corNot.Title,
        Text = corNot.Type?.InternalRef == "nml" ? "Preview not available for emails" :
            corNot.Type?.InternalRef == "nct" ? corNot.Title :
            corNot.Description,
        ItemType = new TypItemModel() { Type = "not" },
        Type = new TypItemModel { Id = corNot.Type?.Id ?? 0, Title = corNot.Type?.Title ?? "Achievement Note", InternalId = corNot.Type?.InternalRef ?? "nch" },
        Created = corNot.CreatedAt == corNot.ModifiedAt,
        CreatedAt = corNot.ModifiedAt,
        CreatedBy = E2M.GetNoteAuthorName(db, corNot.ModifiedBy, corNot.ProxyId)
      };
    }

    /// <summary>
    /// Uses the same title, text, type and author rules as ToItemModel, but fills a NoteModel.
    /// </summary>
    public static NoteModel ToModel(this CORNote corNot, AttainDbContext db)
    {
      return new NoteModel
      {
        Id = corNot.Id,
        Title = corNot.Type?.InternalRef == "nct" ? corNot.Description :
            corNot.Type?.InternalRef == "nml" ? corNot.Description :
            corNot.Title,
        Text = corNot.Type?.InternalRef == "nml" ? "Preview not available for emails" :
            corNot.Type?.InternalRef == "nct" ? corNot.Title :
            corNot.Description,
        ItemType = new TypItemModel() { Type = "not" },
        Type = new TypItemModel { Id = corNot.Type?.Id ?? 0, Title = corNot.Type?.Title ?? "Achievement Note", InternalId = corNot.Type?.InternalRef ?? "nch" },
        Created = corNot.CreatedAt == corNot.ModifiedAt,
        CreatedAt = corNot.ModifiedAt,
        CreatedBy = E2M.GetNoteAuthorName(db, corNot.ModifiedBy, corNot.ProxyId)
      };
    }

    /// <summary>
    /// Adds the attachment, converted by its own ToModel with the caller's name lookup passed
    /// through. Any change to the shared title and text rules must be made in all three methods.
    /// </summary>
    public static NoteWithAttachmentModel WithAttachmentToModel(this CORNote corNot, AttainDbContext db, CORAttachment corAtt, Func<int, string?> getName)
    {
      return new NoteWithAttachmentModel
      {
        Id = corNot.Id,
        Title = corNot.Type?.InternalRef == "nct" ? corNot.Description :
            corNot.Type?.InternalRef == "nml" ? corNot.Description :
            corNot.Title,
        Text = corNot.Type?.InternalRef == "nml" ? "Preview not available for emails" :
            corNot.Type?.InternalRef == "nct" ? corNot.Title :
            corNot.Description,
        ItemType = new TypItemModel() { Type = "not" },
        Type = new TypItemModel { Id = corNot.Type?.Id ?? 0, Title = corNot.Type?.Title ?? "Achievement Note", InternalId = corNot.Type?.InternalRef ?? "nch" },
        Created = corNot.CreatedAt == corNot.ModifiedAt,
        CreatedAt = corNot.ModifiedAt,
        CreatedBy = E2M.GetNoteAuthorName(db, corNot.ModifiedBy, corNot.ProxyId),
        Attachment = corAtt.ToModel(i => getName(i), true, null)
      };
    }
  }
}
