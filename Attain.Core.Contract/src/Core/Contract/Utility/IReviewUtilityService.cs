/*
 * Declares review field management, reusable review values, saving and applying review values on
 * an achievement, and planning filter sections and options. Each field, value and achievement
 * operation exists as a blocking call and a Task-returning twin; the three planning filter members
 * are blocking only.
 */
namespace Attain.Core.Contract.Utility;

using Attain.Contract.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

public interface IReviewUtilityService : IUtilityService, IServiceWithCache
{
    /* Reviews - Fields */
    Task<ICollection<ReviewFieldModel>> GetFieldsAsync();
    ICollection<ReviewFieldModel> GetFields();
    Task<ReviewFieldModel> GetFieldAsync(int id);
    ReviewFieldModel GetField(int id);
    Task<ReviewFieldModel> CreateFieldAsync(ReviewFieldModel field);
    ReviewFieldModel CreateField(ReviewFieldModel field);
    Task<bool> UpdateFieldAsync(ReviewFieldModel field);
    bool UpdateField(ReviewFieldModel field);
    Task<bool> DeleteFieldAsync(int id);
    bool DeleteField(int id);

    /* Reviews - Values */
    Task<ICollection<ReviewValueModel>> GetReusableValuesAsync(int id);
    ICollection<ReviewValueModel> GetReusableValues(int id);
    Task<ReviewValueModel> AddReusableValueAsync(int id, ReviewValueModel value);
    ReviewValueModel AddReusableValue(int id, ReviewValueModel value);
    /// <summary>
    /// Removal takes a single id, while AddReusableValue takes an id plus the value.
    /// </summary>
    Task<bool> RemoveReusableValueAsync(int id);
    bool RemoveReusableValue(int id);

    /* Achievement - Review - Values */
    Task<ReviewItemModel[]> SaveValuesForAchievementAsync(int achId, ReviewItemModel[] items);
    ReviewItemModel[] SaveValuesForAchievement(int achId, ReviewItemModel[] items);

    /// <summary>
    /// Picks the review field by its internal reference string, not by a numeric id.
    /// </summary>
    Task<ReviewItemModel[]> ApplyReviewValueToAchievementAsync(int achId, string fieldInternalRef);
    ReviewItemModel[] ApplyReviewValueToAchievement(int achId, string fieldInternalRef);

    ICollection<FilterSecondarySectionModel> GetPlanningFiltersSectionModels();
    ICollection<FilterSecondaryOptionModel> GetPlanningFiltersOptionModels();
    /// <summary>
    /// Takes the ids of the planning filter options already selected, as an int array.
    /// </summary>
    ICollection<FilterSecondaryOptionModel> GetPlanningFilterOptionsFor(int[] selectedPlanningFilterOptionIds);
}
