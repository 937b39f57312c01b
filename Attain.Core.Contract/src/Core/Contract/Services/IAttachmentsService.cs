/*
 * Declares attachment and hyperlink operations: create hyperlinks on an achievement or an
 * individual, read, download, create, update and delete attachments, and list attachments for a
 * batch of achievement ids.
 */
using Attain.Contract.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Attain.Core.Contract.Services
{
    public interface IAttachmentsService : ICoreService, IServiceWithCache
    {
        Task<HyperlinkModel> CreateHyperlinkForAchievementAsync(int achId, HyperlinkModel hyperlink);

        Task<HyperlinkModel> CreateHyperlinkForIndividualAsync(int indId, HyperlinkModel hyperlink);

        Task<AttachmentModel> GetDefaultAsync();

        Task<AttachmentModel> DownloadAsync(int id);

        Task<AttachmentModel> GetAsync(int id);

        /// <summary>
        /// Deletion needs a checksum along with the id, and returns an attachment model rather than
        /// a flag.
        /// </summary>
        Task<AttachmentModel> DeleteAsync(int id, string checksum);

        /// <summary>
        /// Both arguments here are strings, unlike the int ids elsewhere in this interface.
        /// </summary>
        Task<AttachmentExtensionModel> GetExtensionAsync(string id, string select);

        Task<AttachmentModel> CreateAsync(AttachmentModel attachment);

        Task<AttachmentModel> UpdateAsync(AttachmentModel attachment);
        
        Task<HyperlinkItemModel> UpdateHyperlinkAsync(HyperlinkItemModel hyperlink);

        Task<IList<AchAttachmentListItemModel>> GetForAchievementsAsync(int[] achIds);
    }
}
