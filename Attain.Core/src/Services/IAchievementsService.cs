using Attain.Contract.Enums;
using Attain.Contract.Models;
using Attain.Core.Contract;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Attain.Core.Services
{
    public interface IAchievementsService : ICoreService, IServiceWithCache
    {
        Task<AchModel> GetDefaultAsync();
        Task<AchModel> GetAsync(int id);

        Task<AchModel> CreateAsync(AchModel model);

        Task<MatrixItemModel> CreateMatrixAchByTitleAsync(AchModel ach);
        Task<AchModel> UpdateAsync(AchModel model);

        Task<AchItemModel> AgreeToAchChangesAsync(int id, string note);

        Task<AchItemModel> ApproveChangesAsync(int achId, ApprovalModel changes);


        Task<IList<PendingAgreementItemModel>> GetApprovalDataAsync(int achId, bool showOnlyPending = false);
        Task<List<CoreItemActivityModel>> GetActivityAsync(int achId);

        Task<bool> ConfirmAsync(int id, bool confirmed);
        Task<bool> SetOwnerEffortAsync(OwnerEffortModel effort);
        Task<bool> SetOwnerIncentiveAsync(OwnerIncentiveModel incentive);

        Task<ReviewItemModel[]> ApplyReviewValueAsync(int achId, string fieldInternalRef);

        Task<ReviewItemModel[]> SaveReviewValuesAsync(int id, ReviewItemModel[] review);

        Task<IndicatorItemModel> CreateIndicatorAsync(int parentAchId, IndicatorModel indicator);

        Task<IndicatorItemModel> UpdateIndicatorAsync(IndicatorModel indicator);

        Task<AttachmentModel> UploadImageAsync(int achId, AttachmentModel attachment);


        Task<PageableListModel<CacheAchModel>> FetchAchievementsAsync(FilterSyncModel filter, int skip = 0, int take = int.MaxValue);

        /// <summary>
        /// Returns an instance of GraphicalModel that will display graphed Achievements
        /// </summary>
        /// <param name="filter">core-app filter to apply</param>
        /// <returns>model class that graph can use to display the chart</returns>
        Task<GraphicalModel> GetAchievementsGraphicalAsync(FilterModel filter, int? level = null);
        /// <summary>
        /// Returns an instance of GridModel that will display a grid of Achievements
        /// </summary>
        /// <param name="filter">core-app filter to apply</param>
        /// <returns>model class that grid can use to display the rows</returns>
        Task<GridModel> GetAchievementsGridAsync(FilterModel filter, int parentId = 0, int skip = 0, int take = int.MaxValue, int? level = null);
        /// <summary>
        /// Returns an instance of PageableListModel that will display a list of Achievements as a list
        /// </summary>
        /// <param name="filter">core-app filter to apply</param>
        /// <returns>model class that list can use to display the rows</returns>
        Task<PageableListModel<AchItemModel>> GetAchievementsListAsync(FilterModel filter, int skip=0, int take = int.MaxValue);
        /// <summary>
        /// Returns an instance of MatrixModel that will display a table layout for Achievements
        /// </summary>
        /// <param name="filter">core-app filter to apply</param>
        /// <returns>model class that grid can use to display the rows</returns>
        Task<MatrixModel> GetAchievementsMatrixAsync(FilterModel filter, int? level = null);
        /// <summary>
        /// Returns an instance of NestedModel that will display a nested structure
        /// </summary>
        /// <param name="filter">core-app filter to apply</param>
        /// <returns>model class that grid can use to display the nested results</returns>
        Task<NestedModel> GetAchievementsNestedAsync(FilterModel filter, int parentId = 0, int skip = 0, int take = int.MaxValue, int? level = null);

        Task<IList<NoteItemModel>> GetAchNotesAsync(int achId);

        Task SetStatusEnabledAsync(int id, bool enabled);
        Task SetStatusDefaultAsync(int id, bool @default);
        Task SetItemTypeEnabledAsync(int id, bool enabled);
        Task SetItemTypeDefaultAsync(int id, bool @default);
        bool CanCreate();
    }
}
