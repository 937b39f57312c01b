/*
 * Looks up one source's metadata either by id or by title, both returning the same
 * SourceMetadataModel shape.
 */
using Attain.Module.Sources.Contract.Models;

namespace Attain.Module.Sources.Contract.Services;

public interface ISourceMetadataService
{
    Task<SourceMetadataModel> GetSourceMetadataAsync(int sourceId, CancellationToken cancellationToken = default);
    Task<SourceMetadataModel> GetSourceMetadataByTitleAsync(string sourceTitle, CancellationToken cancellationToken = default);
}
