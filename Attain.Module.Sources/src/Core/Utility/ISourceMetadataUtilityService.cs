using Attain.Core.Contract;
using Attain.Module.Sources.Contract.Services;

namespace Attain.Module.Sources.Core.Utility;

/// <summary>
/// Utility service behind <see cref="Services.SourceMetadataService"/>: reads the metadata of a source.
/// </summary>
public interface ISourceMetadataUtilityService : ISourceMetadataService, ISourcesCoreUtilityService, IServiceWithCache
{
}
