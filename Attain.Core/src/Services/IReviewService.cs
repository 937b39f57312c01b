using Attain.Contract.Models;
using Attain.Core.Contract;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Attain.Core.Services
{
    public interface IReviewService : ICoreService, IServiceWithCache
    {
        Task<ICollection<ReviewFieldModel>> GetFieldsAsync();
        Task<ReviewFieldModel> GetFieldAsync(int id);
        Task<ReviewFieldModel> CreateFieldAsync(ReviewFieldModel field);
        Task<bool> UpdateFieldAsync(ReviewFieldModel field);
        Task<bool> DeleteFieldAsync(int id);
        Task<ICollection<ReviewValueModel>> GetReusableValuesAsync(int id);
        Task<ReviewValueModel> AddReusableValueAsync(int id, ReviewValueModel value);
        Task<bool> RemoveReusableValueAsync(int id);
        Task<ReviewItemModel[]> SaveValuesForAchievementAsync(int achId, ReviewItemModel[] items);
        Task<ReviewItemModel[]> ApplyReviewValueToAchievementAsync(int achId, string fieldInternalRef);
    }
}
