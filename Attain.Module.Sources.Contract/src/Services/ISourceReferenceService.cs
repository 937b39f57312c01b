using Attain.Module.Sources.Contract.Models;

namespace Attain.Module.Sources.Contract.Services;

/// <summary>
/// Serves the source type and authority level lookup lists.
/// </summary>
public interface ISourceReferenceService
{
    Task<ICollection<SourceTypeModel>> GetSourceTypesAsync(CancellationToken cancellationToken = default);
    Task<ICollection<SourceAuthorityModel>> GetAuthorityLevelsAsync(CancellationToken cancellationToken = default);
}
