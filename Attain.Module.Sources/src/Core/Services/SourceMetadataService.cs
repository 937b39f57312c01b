/*
 * Answers source-metadata requests by forwarding each call to an injected
 * ISourceMetadataUtilityService and returning its task unawaited. The class keeps no state beyond
 * that reference.
 */
using Attain.Contract;
using Attain.Core.Contract.Configuration;
using Attain.Module.Sources.Contract.Models;
using Attain.Module.Sources.Core.Utility;
using Attain.Module.Sources.Contract.Services;
using Microsoft.Extensions.DependencyInjection;
using System.Threading;
using System.Threading.Tasks;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;

namespace Attain.Module.Sources.Core.Services;

[ServiceExport(typeof(ISourceMetadataService), typeof(ISourcesCoreUtilityService), DependencyScope.Singleton)]
[ServiceFilterAttribute]
public class SourceMetadataService : SourcesCoreService, ISourceMetadataService
{
    private readonly ISourceMetadataUtilityService _utility;

    public SourceMetadataService(SourcesCoreDependencies coreDependencies, ISourceMetadataUtilityService utility) : base(coreDependencies)
    {
        _utility = utility;
    }

    public Task<SourceMetadataModel> GetSourceMetadataAsync(int sourceId, CancellationToken cancellationToken = default)
          => _utility.GetSourceMetadataAsync(sourceId, cancellationToken);

    /// <summary>
    /// Looks metadata up by a title string instead of a numeric id. The title goes to the utility
    /// exactly as passed, with no trimming or case change here, so any matching rules belong to the
    /// utility.
    /// </summary>
    public Task<SourceMetadataModel> GetSourceMetadataByTitleAsync(string sourceTitle, CancellationToken cancellationToken = default)
        => _utility.GetSourceMetadataByTitleAsync(sourceTitle, cancellationToken);
}
