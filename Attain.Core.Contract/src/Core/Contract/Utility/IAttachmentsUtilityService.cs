using Attain.Contract.Models;
using Attain.Storage.Entities;

namespace Attain.Core.Contract.Utility;

public interface IAttachmentsUtilityService : IUtilityService, IServiceWithCache
{
	// hyperlinks
	HyperlinkItemModel AddHyperlinkItem(CORAch parentAch, HyperlinkItemModel link);

	HyperlinkItemModel CreateHyperlinkItem(CORAch parentAch, int? parentAchId, HyperlinkItemModel link, bool autoSave = true);

	HyperlinkItemModel UpdateHyperlinkItem(HyperlinkItemModel link, bool autoSave = true);

	Task<HyperlinkModel> CreateHyperlinkForAchievementAsync(int achId, HyperlinkModel hyperlink);

	Task<HyperlinkModel> CreateHyperlinkForIndividualAsync(int indId, HyperlinkModel hyperlink);

	// attachments
	Task<AttachmentModel> CreateImageForAchievementAsync(int achId, AttachmentModel attachment);

	AttachmentModel CreateImageForAchievement(int achId, AttachmentModel attachment);

	Task<AttachmentModel> GetDefaultAsync();

	AttachmentModel GetDefault();

	Task<AttachmentModel> DownloadAsync(int id);

	AttachmentModel Download(int id);

	Task<AttachmentModel> GetAsync(int id);

	AttachmentModel Get(int id);

	Task<AttachmentModel> DeleteAsync(int id, string checksum);

	AttachmentModel Delete(int id, string checksum);

	Task<AttachmentExtensionModel> GetExtensionAsync(string id, string select);

	AttachmentExtensionModel GetExtension(string id, string select);

	Task<AttachmentModel> CreateAsync(AttachmentModel attachment);

	AttachmentModel CreateForAchievement(AttachmentModel attachment);

	AttachmentModel CreateForIndividual(AttachmentModel attachment);

	Task<AttachmentModel> UpdateAsync(AttachmentModel attachment);

	AttachmentModel Update(AttachmentModel attachment);

	Task<AttachmentModel> CreateDocumentStoreFileAsync(AttachmentModel attachment);

	IList<AchAttachmentListItemModel> GetForAchievements(int[] achIds);

	/// <summary>
	/// Batch-fetch attachment models by ID (attachment-compatible kinds only — file, image,
	/// SharePoint). Used by Grounding search enrichment to upgrade `attachment`-scope hits
	/// from the raw index payload to full AttachmentModels. Walks the full
	/// ATTACHMENT ← COR_DOCUMENT chain so controller-side downloads behave the same as an
	/// attachment fetched through GetAttachmentAsync. Single DB roundtrip regardless of
	/// result size. Order is preserved to match the caller's input list; unknown IDs are
	/// silently elided. Never throws on empty input or missing IDs.
	/// </summary>
	IList<AttachmentModel> GetForGrounding(int[] attachmentIds);

	Task<IReadOnlyDictionary<int, Attain.Contract.Models.Ai.AttachmentsPageResultModel>> GetIndividualAttachmentsBatchAsync(int[] indIds, int takePerIndividual, int skipPerIndividual);
}
