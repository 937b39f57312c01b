/*
 * Drives summary and grounding-instruction generation by forwarding each call unchanged to an
 * injected ISummarizationUtilityService and returning its task unawaited. The class keeps no state
 * beyond that reference.
 */
using Attain.Contract;
using Attain.Core.Contract.Configuration;
using Attain.Module.Sources.Contract.Models;
using System.Collections.Generic;
using Attain.Module.Sources.Contract.Services;
using Attain.Module.Sources.Core.Utility;
using Microsoft.Extensions.DependencyInjection;
using System.Threading;
using System.Threading.Tasks;

namespace Attain.Module.Sources.Core.Services;

[ServiceExport(typeof(ISummarizationService), typeof(ISourcesCoreUtilityService), DependencyScope.Singleton)]
[ServiceFilterAttribute]
public class SummarizationService : SourcesCoreService, ISummarizationService
{
      private readonly ISummarizationUtilityService _utility;

      public SummarizationService(SourcesCoreDependencies coreDependencies, ISummarizationUtilityService utility) : base(coreDependencies)
      {
            _utility = utility;
      }

      public Task<SummarizationResultModel> GenerateSummariesAsync(int sourceId, IProgressHandler progressHandler, CancellationToken cancellationToken = default)
          => _utility.GenerateSummariesAsync(sourceId, progressHandler, cancellationToken);

      /// <summary>
      /// Accepts several source ids plus the user's prompt text, both forwarded as given.
      /// </summary>
      public Task<GroundingInstructionsModel> GenerateGroundingInstructionsAsync(int[] sourceIds, string userPrompt, CancellationToken cancellationToken = default)
          => _utility.GenerateGroundingInstructionsAsync(sourceIds, userPrompt, cancellationToken);

      /// <summary>
      /// types and progressHandler default to null, and null is forwarded. The same signature on
      /// SourceManagementService goes to a different utility.
      /// </summary>
      public Task<List<TypedSummaryResultModel>> GenerateTypedSummariesAsync(int sourceId, string[] types = null, IProgressHandler progressHandler = null, CancellationToken cancellationToken = default)
          => _utility.GenerateTypedSummariesAsync(sourceId, types, progressHandler, cancellationToken);

      /// <summary>
      /// Takes a display name and a caller-written prompt instead of a type list. Both strings pass
      /// through unchanged, and progressHandler defaults to null.
      /// </summary>
      public Task<SourceSummaryGenerationResult> GenerateCustomTypedSummaryAsync(int sourceId, string displayName, string customPrompt, IProgressHandler progressHandler = null, CancellationToken cancellationToken = default)
          => _utility.GenerateCustomTypedSummaryAsync(sourceId, displayName, customPrompt, progressHandler, cancellationToken);
}
