/*
 * Exposes authorized, versioned endpoints that create, read, list, download, update and delete
 * attachments and hyperlinks. Each action hands its input to Core.Attachments, which the base
 * controller supplies, and returns that service's result. Most actions are plain pass-throughs.
 * The controller itself only picks the individual or achievement path for a new hyperlink, turns a
 * comma-separated id string into integers, and converts stored Base64 data into a file response.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Asp.Versioning;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Attain.Api.Configuration;
using Attain.Core;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Contract.Models;

namespace Attain.Api.Controllers;

/// <summary>
/// Attachment contoller
/// </summary>
[Authorize]
[ApiController]
[Route("api/v{version:apiVersion}/[controller]")]
[ApiVersion("7")]
public class AttachmentController: AttainController
{
  /// <summary>
  /// ctor
  /// </summary>
  public AttachmentController(ExportFactory<ICoreServices> coreServices, CoreDependencies coreDependencies): base (coreServices, coreDependencies) {}

  /// <summary>
  /// This method creates a new hyperlink for one individual or achievement
  /// </summary>
  /// <param name="hyperlink">The data to create the hyperlink</param>
  /// <returns>The model of the created attachment</returns>
  [HttpPost]
  [Route("hyperlink")]
  [LogException("create a new hyperlink for {hyperlink.ItemType} #{hyperlink.ItemId}")]
  public async Task<HyperlinkModel> CreateHyperlink(HyperlinkModel hyperlink)
  {
    // Only the exact, case-sensitive value "ind" selects the individual path; any other ItemType,
    // including null or "IND", creates the hyperlink on an achievement, and ItemId is passed
    // alongside the whole model in both cases.
    return hyperlink.ItemType == "ind"
      ? await Core.Attachments.CreateHyperlinkForIndividualAsync(hyperlink.ItemId, hyperlink)
      : await Core.Attachments.CreateHyperlinkForAchievementAsync(hyperlink.ItemId, hyperlink);
  }
  /// <summary>
  /// This method gets all attachments for the achievements you specify.
  /// </summary>
  /// <param name="ids">One or more ACHIEVEMENT IDS separated by commas.</param>
  /// <returns>A list of attachment objects found.</returns>
  [HttpGet]
  [Route("foraches")]
  [LogException("list attachments for achievements '{ids}'")]
  public async Task<IList<AchAttachmentListItemModel>> GetForAchievements(string ids)
  {
    // Null becomes an empty string, so a missing query yields an empty array rather than an
    // exception. Empty pieces are dropped and the rest trimmed, and unparsable text maps to 0 so
    // it is removed along with zero and negative values. For example, "12, x,,0,7,-3" gives 12 and
    // 7, and duplicates and order are kept.
    var queryIds = (ids ?? string.Empty)
      .Split(',', System.StringSplitOptions.RemoveEmptyEntries | System.StringSplitOptions.TrimEntries)
      .Select(s => int.TryParse(s, out var parsed) ? parsed : 0)
      .Where(id => id > 0)
      .ToArray();
    // The core call is still made when no valid id survives.
    return await Core.Attachments.GetForAchievementsAsync(queryIds);
  }
  /// <summary>
  /// Gets the default attachment.
  /// </summary>
  /// <returns>Attachment item</returns>
  [HttpGet]
  [Route("default")]
  [LogException("get the default attachment")]
  public async Task<AttachmentModel> GetDefaultAttachment()
  {
    return await Core.Attachments.GetDefaultAsync();
  }
  /// <summary>
  /// Downloads the raw binary file for an attachment.
  /// </summary>
  /// <param name="id">Search identifier of the attachment</param>
  /// <returns>File stream result</returns>
  [HttpGet]
  [Route("download/{id}")]
  [LogException("download attachment file #{id}")]
  public async Task<IActionResult> DownloadFile(int id)
  {
    // A missing attachment and an attachment without stored file data are reported as two distinct
    // 404 responses with different messages.
    var attachment = await Core.Attachments.DownloadAsync(id);
    if (attachment == null)
    {
      return NotFound(new { message = "The attachment does not exist." });
    }
    if (attachment.Data == null)
    {
      return NotFound(new { message = "The file of this attachment is not in the attachment storage." });
    }
    // Data holds the file as Base64 text; a value that is not valid Base64 makes
    // Convert.FromBase64String throw a FormatException rather than return a 404.
    var bytes    = System.Convert.FromBase64String(attachment.Data);
    // Missing metadata falls back to generic values: without a MimeType the bytes are served as
    // application/octet-stream, and without a Link the download is named after the id, so id 42
    // becomes attachment_42.
    var mimeType = attachment.MimeType ?? "application/octet-stream";
    var fileName = attachment.Link ?? $"attachment_{id}";
    // Passing a file name makes the response a download carrying that name in its
    // Content-Disposition header.
    return File(bytes, mimeType, fileName);
  }
  /// <summary>
  /// Get all details for a given attachment
  /// </summary>
  /// <param name="id">Search identifier of the attachment</param>
  /// <returns>Respons with the attachment item</returns>
  [HttpGet]
  [Route("get")]
  [LogException("get attachment #{id}")]
  public async Task<AttachmentModel> GetAttachment(int id)
  {
    return await Core.Attachments.GetAsync(id);
  }
  /// <summary>
  /// Delete an attachment item
  /// </summary>
  /// <param name="id">Search identifier of the attachment</param>
  /// <param name="checksum">Checksum of the attachment</param>
  /// <returns>Success or failure</returns>
  [HttpPost]
  [Route("delete")]
  [LogException("delete attachment #{id}")]
  public async Task<AttachmentModel> DeleteAttachment(int id, string checksum)
  {
    // The checksum is forwarded untouched, and the controller makes no check of its own before the
    // core delete.
    return await Core.Attachments.DeleteAsync(id, checksum);
  }
  /// <param name="id">Search identifier of the attachment</param>
  /// <returns>A respons with the attachment extension.</returns>
  [HttpPost]
  [Route("extension")]
  [LogException("get attachment extension for #{id}")]
  public async Task<AttachmentExtensionModel> GetAttachmentExtension(string id, string select)
  {
    // Unlike the other lookups, id arrives here as a string and is forwarded unparsed together
    // with select.
    return await Core.Attachments.GetExtensionAsync(id, select);
  }
  /// <summary>
  /// Create an attachment item
  /// </summary>
  /// <param name="attachment">The attachment data to store.</param>
  /// <returns>The model of the created attachment.</returns>
  [HttpPost]
  [Route("create")]
  [LogException("create a new attachment for {attachment.ItemType} #{attachment.ItemId}")]
  public async Task<AttachmentModel> CreateAttachment(AttachmentModel attachment)
  {
    return await Core.Attachments.CreateAsync(attachment);
  }
  /// <summary>
  /// Update an attachment item
  /// </summary>
  /// <param name="attachment">Attachment data model</param>
  /// <returns>Success or failure</returns>
  [HttpPost]
  [Route("update")]
  [LogException("update an attachment #{attachment.Id} for {attachment.ItemType} #{attachment.ItemId}")]
  public async Task<AttachmentModel> UpdateAttachment(AttachmentModel attachment)
  {
    return await Core.Attachments.UpdateAsync(attachment);
  }
  /// <summary>
  /// Updates a hyperlink.
  /// </summary>
  /// <param name="hyperlink">Updated hyperlink item.</param>
  /// <returns>The updated hyperlink.</returns>
  [HttpPost]
  [Route("hyperlink/update")]
  [LogException("update hyperlink #{hyperlink.Id}")]
  public async Task<HyperlinkItemModel> UpdateHyperlink(HyperlinkItemModel hyperlink)
  {
    return await Core.Attachments.UpdateHyperlinkAsync(hyperlink);
  }
}
