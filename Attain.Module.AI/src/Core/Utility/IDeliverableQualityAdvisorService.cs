using Attain.Contract.Models;
using Attain.Core.Contract;

namespace Attain.Module.AI.Core.Utility
{
    /// <summary>
    /// Analyzes a deliverable's quality via an OpenAI assistant/thread/run loop.
    /// </summary>
    public interface IDeliverableQualityAdvisorService : IAiCoreUtilityService, IServiceWithCache
    {
        /// <summary>
        /// Calls the OpenAI assistant endpoint with <paramref name="input"/> and returns the
        /// parsed analysis (score — 1 is best, 4 is worst, 0 for unscored answers such as
        /// "Hey" — plus suggestions on how to decrease it).
        /// </summary>
        Task<DeliverableAnalysis> AdviseAsync(string endpoint, string key, string assistantId, string input, CancellationToken cancellationToken);

        /// <summary>
        /// Builds an analysis prompt from an achievement item's view/edit detail, analyzes it,
        /// and applies the recommended score and note back onto the item (only when the score is
        /// a scored value, 1–4; an unscored answer such as "Hey" (0) is left untouched).
        /// </summary>
        Task AdviseAsync(CoreItemModel item, CancellationToken cancellationToken);
    }
}
