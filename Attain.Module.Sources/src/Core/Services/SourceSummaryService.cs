/*
 * Generates and reads back source summaries by forwarding each call to an injected
 * ISourceSummaryUtilityService, keeping no state beyond that reference.
 */
using Attain.Core.Contract.Configuration;
using Attain.Module.Sources.Contract.Models;
using Attain.Module.Sources.Contract.Services;
using Attain.Module.Sources.Core.Utility;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Attain.Module.Sources.Core.Services;

/// <summary>
/// Service implementation for generating and managing source summaries.
/// </summary>
[ServiceExport(typeof(ISourceSummaryService), typeof(ISourcesCoreUtilityService), DependencyScope.Singleton)]
[ServiceFilterAttribute]
public class SourceSummaryService : SourcesCoreService, ISourceSummaryService
{
    private readonly ISourceSummaryUtilityService _utility;

    public SourceSummaryService(SourcesCoreDependencies coreDependencies, ISourceSummaryUtilityService utility) : base(coreDependencies)
    {
        _utility = utility;
    }

    /// <summary>
    /// GenerateSummaryAsync and GetSummaryAsync take the same id and summary type and return the
    /// same result type. The method called decides whether the utility is asked to generate or to
    /// get; nothing here chooses between them.
    /// </summary>
    public Task<SourceSummaryGenerationResult> GenerateSummaryAsync(int sourceId, string summaryType, CancellationToken cancellationToken = default)
        => _utility.GenerateSummaryAsync(sourceId, summaryType, cancellationToken);

    public Task<SourceSummaryGenerationResult> GetSummaryAsync(int sourceId, string summaryType, CancellationToken cancellationToken = default)
        => _utility.GetSummaryAsync(sourceId, summaryType, cancellationToken);

    /// <summary>
    /// Takes only the source id, with no summary type, and returns a list of the same result type.
    /// </summary>
    public Task<List<SourceSummaryGenerationResult>> GetSummariesBySourceAsync(int sourceId, CancellationToken cancellationToken = default)
        => _utility.GetSummariesBySourceAsync(sourceId, cancellationToken);
}
