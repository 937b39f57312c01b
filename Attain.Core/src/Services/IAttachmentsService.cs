using Attain.Contract.Models;
using Attain.Core.Contract;
using System.Threading.Tasks;

namespace Attain.Core.Services
{
    public interface IAttachmentsService : ICoreService, IServiceWithCache
    {
        Task<HyperlinkModel> CreateHyperlinkForAchievementAsync(int achId, HyperlinkModel hyperlink);
        Task<HyperlinkModel> CreateHyperlinkForIndividualAsync(int indId, HyperlinkModel hyperlink);

        Task<AttachmentModel> GetDefaultAsync();
        Task<AttachmentModel> DownloadAsync(int id);

        Task<AttachmentModel> GetAsync(int id);
        Task<AttachmentModel> DeleteAsync(int id, string checksum);

        Task<AttachmentExtensionModel> GetExtensionAsync(string id, string select);

        Task<AttachmentModel> CreateAsync(AttachmentModel attachment);
        Task<AttachmentModel> UpdateAsync(AttachmentModel attachment);
    }
}
