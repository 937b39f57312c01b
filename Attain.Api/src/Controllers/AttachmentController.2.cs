/*
 * Sends attachment and hyperlink requests for people and achievements to the core attachment
 * service, mostly passing models and ids straight through. Hyperlink creation chooses the
 * individual or achievement method from the item type. The achievement listing turns a
 * comma-separated id string into integers, and download decodes stored base64 data into a binary
 * file response. Delete forwards a checksum with the id, and the extension lookup takes a string
 * id plus a selection string.
 */
using Asp.Versioning;
using Attain.Api.Configuration;
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Api.Controllers {
  /// <summary>
  /// Controller for managing attachments and hyperlinks for individuals and achievements.
  /// </summary>
  [Authorize]
  [ApiController]
  [Route("api/v{version:apiVersion}/[controller]")]
  [ApiVersion("7")]
  public class AttachmentController : AttainController {
    /// <summary>
    /// Initializes a new instance of the <see cref="AttachmentController"/> class.
    /// </summary>
    /// <param name="coreServices">Factory for creating core service instances.</param>
    /// <param name="coreDependencies"><see cref="Attain.Core.CoreDependencies"/> object that holds common service dependencies.</param>
    public AttachmentController(ExportFactory<ICoreServices> coreServices, Attain.Core.CoreDependencies coreDependencies) : base(coreServices, coreDependencies) { }

    /// <summary>
    /// Creates a hyperlink for an individual or achievement.
    /// </summary>
    /// <param name="hyperlink">The hyperlink model to create.</param>
    /// <returns>The created hyperlink associated with the item.</returns>
    [HttpPost("hyperlink")]
    [LogException("create a new hyperlink for {hyperlink.ItemType} #{hyperlink.ItemId}")]
    public async Task<HyperlinkModel> CreateHyperlink(HyperlinkModel hyperlink) {
      // Only the exact, case-sensitive value ind goes to the individual method; any other type,
      // including null or an empty string, is treated as an achievement.
      if (hyperlink.ItemType == "ind") {
        return await Core.Attachments.CreateHyperlinkForIndividualAsync(hyperlink.ItemId, hyperlink);
      } else {
        return await Core.Attachments.CreateHyperlinkForAchievementAsync(hyperlink.ItemId, hyperlink);
      }
    }

    /// <summary>
    /// Retrieves attachments for a list of achievements.
    /// </summary>
    /// <param name="ids">Comma-separated list of achievement IDs.</param>
    /// <returns>List of achievement attachment models.</returns>
    [HttpGet("foraches")]
    [LogException("list attachments for achievements '{ids}'")]
    public async Task<IList<AchAttachmentListItemModel>> GetForAchievements(string ids) {
      // Parsing is lenient. Blank entries and whitespace are dropped, unparsable or non-positive
      // entries become zero and are filtered out, and a null query gives an empty array. For
      // example '3, x, ,-2,7' yields [3, 7]; duplicates are kept, so '3,3' yields [3, 3].
      int[] idArr = (ids ?? string.Empty)
          .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
          .Select(s => int.TryParse(s, out int idVal) ? idVal : 0).Where(id => id > 0).ToArray();

      return await Core.Attachments.GetForAchievementsAsync(idArr);
    }

    /// <summary>
    /// Gets the default attachment model for unattached files.
    /// </summary>
    /// <returns>The default attachment model.</returns>
    [HttpGet("default")]
    [LogException("get the default attachment")]
    public async Task<AttachmentModel?> GetDefaultAttachment() {
      // No id is taken here; which attachment counts as the default is decided by the service.
      return await Core.Attachments.GetDefaultAsync();
    }

    /// <summary>
    /// Downloads an attachment as a binary file.
    /// </summary>
    /// <param name="id">The ID of the attachment to download.</param>
    /// <returns>The file result containing the binary data.</returns>
    [HttpGet("download/{id}")]
    [LogException("download attachment file #{id}")]
    public async Task<IActionResult> DownloadFile(int id) {
      var attachment = await Core.Attachments.DownloadAsync(id);

      // Both a missing attachment and one whose data is null give 404.
      if (attachment?.Data == null) {
        return NotFound();
      }

      // Convert base64 data to bytes
      var fileBytes = Convert.FromBase64String(attachment.Data);
      // When no MIME type is stored, the file is sent as generic binary.
      var mimeType = attachment.MimeType ?? "application/octet-stream";
      // The cast exposes the item's Link, which becomes the download file name; without a link the
      // name is built from the id, for example attachment_42.
      var fileName = ((AttachmentItemModel)attachment).Link ?? $"attachment_{id}";

      // Passing a file name makes the response carry a Content-Disposition header, so the client
      // receives the file under that name.
      return File(fileBytes, mimeType, fileName);
    }

    /// <summary>
    /// Retrieves attachment information without binary data.
    /// </summary>
    /// <param name="id">The ID of the attachment.</param>
    /// <returns>The attachment model.</returns>
    [HttpGet("get")]
    [LogException("get attachment #{id}")]
    public async Task<AttachmentModel?> GetAttachment(int id) {
      // The route has no placeholder, so the id binds from the query string.
      return await Core.Attachments.GetAsync(id);
    }

    /// <summary>
    /// Deletes an attachment.
    /// </summary>
    /// <param name="id">The ID of the attachment to delete.</param>
    /// <param name="checksum">The checksum for optimistic concurrency checking.</param>
    /// <returns>The deleted attachment model.</returns>
    [HttpPost("delete")]
    [LogException("delete attachment #{id}")]
    public async Task<AttachmentModel?> DeleteAttachment(int id, string checksum) {
      // Both the id and the checksum bind from the query string even though this is a POST, and
      // the checksum goes to the service unchanged.
      return await Core.Attachments.DeleteAsync(id, checksum);
    }

    /// <summary>
    /// Retrieves extension information for an attachment (preview and checksum).
    /// </summary>
    /// <param name="id">The ID or link of the attachment.</param>
    /// <param name="select">List of extensions to retrieve.</param>
    /// <returns>The attachment extension model.</returns>
    [HttpPost("extension")]
    [LogException("get attachment extension for #{id}")]
    public async Task<AttachmentExtensionModel?> GetAttachmentExtension(string id, string select) {
      // The id is a string so that either an attachment number or a link can be passed; select is
      // forwarded without parsing.
      return await Core.Attachments.GetExtensionAsync(id, select);
    }

    /// <summary>
    /// Creates an attachment for a person or achievement.
    /// </summary>
    /// <param name="attachment">The attachment to create.</param>
    /// <returns>The created attachment model.</returns>
    [HttpPost("create")]
    [LogException("create a new attachment for {attachment.ItemType} #{attachment.ItemId}")]
    public async Task<AttachmentModel> CreateAttachment(AttachmentModel attachment) {
      // The complex model binds from the request body, and the service's returned model is sent
      // back as is.
      return await Core.Attachments.CreateAsync(attachment);
    }

    /// <summary>
    /// Updates an attachment for a person or achievement.
    /// </summary>
    /// <param name="attachment">The attachment to update.</param>
    /// <returns>The updated attachment model.</returns>
    [HttpPost("update")]
    [LogException("update an attachment #{attachment.Id} for {attachment.ItemType} #{attachment.ItemId}")]
    public async Task<AttachmentModel> UpdateAttachment(AttachmentModel attachment) {
      // The model's Id, ItemType and ItemId also fill the logging template on this action, so they
      // should be set by the client.
      return await Core.Attachments.UpdateAsync(attachment);
    }

    /// <summary>
    /// Updates a hyperlink.
    /// </summary>
    /// <param name="hyperlink">The hyperlink to update.</param>
    /// <returns>The updated hyperlink model.</returns>
    [HttpPost("hyperlink/update")]
    [LogException("update hyperlink #{hyperlink.Id}")]
    public async Task<HyperlinkItemModel> UpdateHyperlink(HyperlinkItemModel hyperlink) {
      // Unlike creation, an update needs no item-type branch, because the service works from the
      // hyperlink item alone.
      return await Core.Attachments.UpdateHyperlinkAsync(hyperlink);
    }
  }
}
