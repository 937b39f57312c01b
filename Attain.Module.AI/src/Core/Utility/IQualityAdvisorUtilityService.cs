using Attain.Contract.Enums;
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Module.AI.Contract.Models;

namespace Attain.Module.AI.Core.Utility
{
    /// <summary>
    /// Service for running LLMs to score the effectiveness and objectiveness of achievement descriptions.
    /// </summary>
    public interface IQualityAdvisorUtilityService : IAiCoreUtilityService, IServiceWithCache
    {
        /// <summary>
        /// Runs AI assessment on a specific achievement metric.
        /// </summary>
        Task<AchQualityModel?> GetAsync(int achId, AchievementQualityFactor factor, CancellationToken cancellationToken = default);

        /// <summary>
        /// Forces a new AI assessment for a specific achievement metric.
        /// </summary>
        Task<AchQualityModel?> AdviseAsync(int achId, AchievementQualityFactor factor, CancellationToken cancellationToken = default);

        /// <summary>
        /// Runs AI assessment sequentially on all achievements unadvised for the specified metric.
        /// </summary>
        IAsyncEnumerable<AchQualityModel> AdviseUnadvisedAsync(AchievementQualityFactor factor, CancellationToken cancellationToken = default);

        /// <summary>
        /// Applies an AI assessed score and recommendation to an achievement.
        /// </summary>
        Task<bool> ApplyAsync(AchQualityModel achQuality, CancellationToken cancellationToken = default);

        /// <summary>
        /// Checks workspace settings and applies cached AI Advisor scores to findings and project narratives if enabled.
        /// </summary>
        Task ApplyRatingsOnAsync(List<AchItemModel> achItems, CancellationToken cancellationToken = default);

        /// <summary>
        /// Retrieves previous quality assessments for a specific achievement.
        /// </summary>
        Task<ICollection<AchQualityModel>> GetQualityHistoryAsync(int achId, CancellationToken cancellationToken = default);
    }
}
