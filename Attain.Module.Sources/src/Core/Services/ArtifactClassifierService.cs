/*
 * Answers artifact classification questions by delegating each call to an injected
 * IArtifactClassifierUtilityService. Both members are synchronous and return the utility's values
 * directly, with no logic added.
 */
using Attain.Core.Contract.Configuration;
using Attain.Module.Sources.Core.Utility;
using Attain.Module.Sources.Contract.Services;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.Generic;

namespace Attain.Module.Sources.Core.Services;

[ServiceExport(typeof(IArtifactClassifierService), typeof(ISourcesCoreUtilityService), DependencyScope.Singleton)]
[ServiceFilterAttribute]
public class ArtifactClassifierService : SourcesCoreService, IArtifactClassifierService
{
      private readonly IArtifactClassifierUtilityService _utility;

      public ArtifactClassifierService(SourcesCoreDependencies coreDependencies, IArtifactClassifierUtilityService utility) : base(coreDependencies)
      {
            _utility = utility;
      }

      /// <summary>
      /// contentSample defaults to null and is forwarded as given, along with both type strings.
      /// </summary>
      public ArtifactExtractionType ClassifyArtifact(string contentType, string artifactType, byte[] contentSample = null)
            => _utility.ClassifyArtifact(contentType, artifactType, contentSample);

      public ICollection<string> GetSupportedContentTypes() => _utility.GetSupportedContentTypes();
}
