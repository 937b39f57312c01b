using Attain.Contract.Dtos;
using Attain.Contract.Models;
using Attain.Storage;
using Attain.Storage.Entities;
using Attain.Contract.Models.Ai;


namespace Attain.Core.Contract.Utility;

public interface IAchievementsUtilityService : IUtilityService, IServiceWithCache
{
	Task<AchModel> GetDefaultAsync();

	AchModel GetDefault(bool skipDefaultLinkedInd = false);

	List<IndItemLinkedToAchModel> GetDefaultLinkedInd(int itemTypeId);

	int GetDefaultIndLinkType(int itemTypeId);

	bool CanCreate();

	Task<AchModel> GetAsync(int id);

	Task<int?> GetWorkspaceIdAsync(int id);

	Task<AchModel> CreateAsync(AchModel model, bool generateNotifications = true,
		bool generateSuggestions = true, bool recalcInheritance = true);

	Task<MatrixItemModel> CreateMatrixAchByTitleAsync(AchModel ach);

	Task<AchModel> UpdateAsync(AchModel model);

	string Assert(Func<bool> assertion);

	int GenerateSuggestionsForAch(int achId, bool timeBasedOnly = false);

	void UpdateSuggestionsForMeaningfulAchievements(bool timeBasedOnly);

	bool IsAgreementNoteRequired(int achId, int statusId, int typeId);

	Task<AchItemModel> AgreeToAchChangesAsync(int id, string note);
	AchItemModel AgreeToAchChanges(int id, string note);

	void ProcessPendingAgreementWithNote(CoreItemModel item);
	void ProcessPendingAgreementWithNote(CacheAchItemModel item);
	CoreItemModel ProcessPendingAgreementFull(CoreItemModel item, ICollection<int> reportsIds, int accIndId, bool accHasParent, bool accIsAdmin);

	Task<AchItemModel> ApproveChangesAsync(int achId, ApprovalModel changes);
	AchItemModel ApproveChanges(int achId, ApprovalModel changes);

	// Pending approval
	Task<IList<PendingAgreementItemModel>> GetApprovalDataAsync(int achId, bool showOnlyPending = false);
	IList<PendingAgreementItemModel> GetApprovalData(int achId, bool showOnlyPending = false);

	Task<List<CoreItemActivityModel>> GetActivityAsync(int achId);
	List<CoreItemActivityModel> GetActivity(int achId);

	Task<bool> ConfirmAsync(int id, bool confirmed);
	bool Confirm(int id, bool confirmed);

	Task<StaItemModel> UpdateReviewStatusAsync(int achId, int? rStatusId);
	StaItemModel UpdateReviewStatus(int achId, int? rStatusId);

	Task<bool> SetOwnerEffortAsync(OwnerEffortModel effort);
	bool SetAchievementOwnerEffort(OwnerEffortModel effort);

	Task<bool> SetOwnerIncentiveAsync(OwnerIncentiveModel incentive);
	bool SetAchievementOwnerIncentive(OwnerIncentiveModel incentive);

	Task<IList<NoteItemModel>> GetAchNotesAsync(int achId);

	Task<IReadOnlyDictionary<int, IList<AchNoteItemModel>>> GetAchievementNotesBatchAsync(int[] achIds, DateTime? since = null, int takePerAchievement = 20, int skipPerAchievement = 0);

	Task<IReadOnlyDictionary<int, int>> GetAchievementNoteCountsBatchAsync(int[] achIds, DateTime? since = null);

	Task<IReadOnlyDictionary<int, IList<AchIndicatorItemModel>>> GetAchievementIndicatorsBatchAsync(int[] achIds, int takePerAchievement = 10, int skipPerAchievement = 0);

	Task<IReadOnlyDictionary<int, int>> GetAchievementIndicatorCountsBatchAsync(int[] achIds);

	Task<IReadOnlyDictionary<int, IList<AchDeliverableItemModel>>> GetAchievementDeliverablesBatchAsync(int[] achIds, int takePerAchievement = 10, int takeTargetsPerDeliverable = 5, int skipPerAchievement = 0);

	Task<IReadOnlyDictionary<int, int>> GetAchievementDeliverableCountsBatchAsync(int[] achIds);

	/// <summary>
	/// Batched agreement info for an arbitrary list of achievement rows. Used by
	/// Mindmap, whose achievements don't always have COR_ACH.APPROVALDATA cached
	/// (chains pre-date the inbound hook, and neighbor rows aren't queried with
	/// the approval-data join). This method recomputes pending-approvals on a
	/// per-achievement basis when the cache is empty — critical for surfacing
	/// ancestor-edit approval banners in the mindmap.
	/// </summary>
	Task<IReadOnlyDictionary<int, AgreementInfoModel>> GetAchievementAgreementBatchAsync(IList<SqlAchItemDto> achievements);

	/// <summary>
	/// Batched pending-approval loader for a given set of achievement IDs.
	/// Deserializes COR_ACH.APPROVALDATA per row. Used by the mindmap to
	/// expose "X is awaiting your approval before Y" signals for ancestors.
	/// </summary>
	Task<IReadOnlyDictionary<int, IList<PendingAgreementItemModel>>> GetAchievementPendingApprovalsBatchAsync(int[] achIds);

	Task SetStatusEnabledAsync(int id, bool enabled);

	Task SetStatusDefaultAsync(int id, bool @default);

	Task<int> GetManagerAchievementsCountAsync();

	Task<ICollection<CoreItemHistoryModel>> GetAchHistoryAsync(int achId, ICollection<string> fields = default);

	Task SetItemTypeEnabledAsync(int id, bool enabled);

	Task SetItemTypeDefaultAsync(int id, bool @default);

	int SetAndSaveApprovalData(AttainDbContext db, CORAch corAch);

	void SetAndSaveApprovalData(int achId);

	Task RecalculateApprovalForIndIdAsync(int indId);
	Task ValidateApprovalDataForGivenAchAsync(List<int> achIds, string label = "");

	Task ApproveTriggersProcessingAsync();
	/// <summary>
	/// Scans all locked, unconfirmed, agreed-but-requiresApproval achievements
	/// whose LIVEDATE has already passed, and re-evaluates their approval requirements.
	/// Achievements that no longer need approval are confirmed; those still needing
	/// it remain locked with updated pending approval data.
	/// </summary>
	/// <returns>Count of achievements that were confirmed.</returns>
	Task<int> RecalculateApprovalsForReachedLiveDatesAsync();

	Task<string> GetIndNameByAccIdAsync(int id);

	string GetIndNameByAccId(int id);

	Task<Dictionary<int, AchievementEnrichmentData>> GetAchievementEnrichmentDataAsync(
		IEnumerable<int> achievementIds,
		bool includeDescription);

	Task<IReadOnlyList<SuggestionItemModel>> GetSuggestionTypesAsync(bool includeInactive = false, CancellationToken cancellationToken = default);
}
