/*
 * Gives a scoped facade over Utility.Attachments for attachments and hyperlinks. Each public
 * method passes its arguments on unchanged and returns the utility's result, adding only the
 * LogBefore message declared on it. Most calls await an asynchronous utility method.
 * UpdateHyperlinkAsync and GetForAchievementsAsync call synchronous ones instead and wrap the
 * result in Task.FromResult, so their work runs on the caller's thread before the task is
 * returned.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Configuration;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.EntityFrameworkCore;

namespace Attain.Core.Services
{
  /// <summary>
  /// Exported under both IAttachmentsService and ICoreService with DependencyScope.Scoped.
  /// </summary>
  [ServiceFilter, ServiceExport(typeof(IAttachmentsService), typeof(ICoreService), DependencyScope.Scoped)]
  public class AttachmentsService : CoreService, IAttachmentsService
  {
    public AttachmentsService(CoreDependencies coreDependencies) : base(coreDependencies) { }

    #region Public methods - IAttachmentsService

    /// <inheritdoc/>
    [LogBefore("create hyperlink for achievement #{achId}")]
    public async Task<HyperlinkModel> CreateHyperlinkForAchievementAsync(int achId, HyperlinkModel hyperlink)
    {
      return await Utility.Attachments.CreateHyperlinkForAchievementAsync(achId, hyperlink);
    }
    /// <inheritdoc/>
    [LogBefore("create hyperlink for individual #{indId}")]
    public async Task<HyperlinkModel> CreateHyperlinkForIndividualAsync(int indId, HyperlinkModel hyperlink)
    {
      return await Utility.Attachments.CreateHyperlinkForIndividualAsync(indId, hyperlink);
    }
    /// <inheritdoc/>
    [LogBefore("get the default attachment")]
    public async Task<AttachmentModel> GetDefaultAsync()
    {
      return await Utility.Attachments.GetDefaultAsync();
    }

    /// <inheritdoc/>
    [LogBefore("get the attachment to download")]
    public async Task<AttachmentModel> DownloadAsync(int id)
    {
      return await Utility.Attachments.DownloadAsync(id);
    }
    /// <inheritdoc/>
    [LogBefore("get the attachment #{id}")]
    public async Task<AttachmentModel> GetAsync(int id)
    {
      return await Utility.Attachments.GetAsync(id);
    }

    /// <inheritdoc/>
    [LogBefore("delete the attachment #{id}")]
    public async Task<AttachmentModel> DeleteAsync(int id, string checksum)
    {
      // The checksum is not checked here; it is handed to Utility.Attachments together with the
      // id.
      return await Utility.Attachments.DeleteAsync(id, checksum);
    }

    /// <inheritdoc/>
    [LogBefore("get the attachment extension data id: '{id}' select: '{select}'")]
    public async Task<AttachmentExtensionModel> GetExtensionAsync(string id, string select)
    {
      // Unlike the other lookups, the id here is a string, and both it and select are forwarded
      // without parsing.
      return await Utility.Attachments.GetExtensionAsync(id, select);
    }

    /// <inheritdoc/>
    [LogBefore("create the attachment for '{attachment.ItemType}'")]
    public async Task<AttachmentModel> CreateAsync(AttachmentModel attachment)
    {
      return await Utility.Attachments.CreateAsync(attachment);
    }

    /// <inheritdoc/>
    [LogBefore("update the attachment id: #{attachment.Id}")]
    public async Task<AttachmentModel> UpdateAsync(AttachmentModel attachment)
    {
      return await Utility.Attachments.UpdateAsync(attachment);
    }

    /// <inheritdoc/>
    [LogBefore("update hyperlink #{hyperlink.Id}")]
    public async Task<HyperlinkItemModel> UpdateHyperlinkAsync(HyperlinkItemModel hyperlink)
    {
      // UpdateHyperlinkItem is synchronous and is called with true as its second argument;
      // Task.FromResult only adapts its result to the async interface.
      return await Task.FromResult(Utility.Attachments.UpdateHyperlinkItem(hyperlink, true));
    }

    /// <inheritdoc/>
    [LogBefore("list attachments for {achIds.Length} achievements")]
    public async Task<IList<AchAttachmentListItemModel>> GetForAchievementsAsync(int[] achIds)
    {
      // All requested achievement ids go to the utility in one call, and one IList comes back for
      // the whole set rather than one list per achievement.
      return await Task.FromResult(Utility.Attachments.GetForAchievements(achIds));
    }

    #endregion

  }
}
