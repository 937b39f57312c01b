/*
 * Declares achievement operations: create, read and update achievements, record agreement,
 * approval and confirmation, attach indicators, images and review values, and load achievements
 * through several filtered views (graphical, grid, list, matrix, nested). The view loaders take a
 * FilterModel, while FetchAchievementsAsync takes a FilterSyncModel and returns pageable cache
 * models.
 */
using Attain.Contract.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Attain.Core.Contract.Services
{
    public interface IAchievementsService : ICoreService, IServiceWithCache
    {
        Task<AchModel> GetDefaultAsync();

        Task<AchModel> GetAsync(int id);
        
        Task<AchArtifactsResultModel> GetAchArtifactsAsync(int achId);

        Task<AchModel> CreateAsync(AchModel model);

        Task<MatrixItemModel> CreateMatrixAchByTitleAsync(AchModel ach);

        Task<AchModel> UpdateAsync(AchModel model);
        
        /// <summary>
        /// Agreement takes the achievement id and a note string, and returns an item model.
        /// </summary>
        Task<AchItemModel> AgreeToAchChangesAsync(int id, string note);

        Task<AchItemModel> ApproveChangesAsync(int achId, ApprovalModel changes);

        Task<IList<PendingAgreementItemModel>> GetApprovalDataAsync(int achId, bool showOnlyPending = false);

        Task<List<CoreItemActivityModel>> GetActivityAsync(int achId);

        Task<bool> ConfirmAsync(int id, bool confirmed);

        Task<StaItemModel> UpdateReviewStatusAsync(int achId, int? rStatusId);

        Task<bool> SetOwnerEffortAsync(OwnerEffortModel effort);

        Task<bool> SetOwnerIncentiveAsync(OwnerIncentiveModel incentive);

        /// <summary>
        /// The field is named by its internal reference string; both review members return an array
        /// of review items.
        /// </summary>
        Task<ReviewItemModel[]> ApplyReviewValueAsync(int achId, string fieldInternalRef);

        Task<ReviewItemModel[]> SaveReviewValuesAsync(int id, ReviewItemModel[] review);

        Task<IndicatorItemModel> CreateIndicatorAsync(int parentAchId, IndicatorModel indicator);
        Task<IndicatorItemModel> UpdateIndicatorAsync(IndicatorModel indicator);

        Task<AttachmentModel> UploadImageAsync(int achId, AttachmentModel attachment);

        /// <summary>
        /// skip defaults to 0 and take to int.MaxValue, so a call with only a filter passes the
        /// largest int as take.
        /// </summary>
        Task<PageableListModel<CacheAchModel>> FetchAchievementsAsync(FilterSyncModel filter, int skip = 0, int take = int.MaxValue);

        Task<GraphicalModel> GetAchievementsGraphicalAsync(FilterModel filter, int? level = null);

        /// <summary>
        /// parentId defaults to 0 and level to null, the same defaults the nested loader uses.
        /// </summary>
        Task<GridModel> GetAchievementsGridAsync(FilterModel filter, int parentId = 0, int skip = 0, int take = int.MaxValue, int? level = null);

        Task<PageableListModel<AchItemModel>> GetAchievementsListAsync(FilterModel filter, int skip = 0, int take = int.MaxValue);

        Task<MatrixModel> GetAchievementsMatrixAsync(FilterModel filter, int? level = null);

        Task<NestedModel> GetAchievementsNestedAsync(FilterModel filter, int parentId = 0, int skip = 0, int take = int.MaxValue, int? level = null);

        Task<IList<NoteItemModel>> GetAchNotesAsync(int achId);

        Task SetStatusEnabledAsync(int id, bool enabled);

        /// <summary>
        /// The @ prefix lets the C# keyword default serve as a parameter name.
        /// </summary>
        Task SetStatusDefaultAsync(int id, bool @default);

        Task SetItemTypeEnabledAsync(int id, bool enabled);

        Task SetItemTypeDefaultAsync(int id, bool @default);

        /// <summary>
        /// CanCreate is the only synchronous member of this interface.
        /// </summary>
        bool CanCreate();
    }
}
