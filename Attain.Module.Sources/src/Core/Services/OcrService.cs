/*
 * Offers OCR by forwarding to an injected IOcrUtilityService, with no logic of its own.
 */
using Attain.Contract;
using Attain.Core.Contract.Configuration;
using Attain.Module.Sources.Core.Utility;
using Attain.Module.Sources.Contract.Services;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Attain.Module.Sources.Core.Services;

[ServiceExport(typeof(IOcrService), typeof(ISourcesCoreUtilityService), DependencyScope.Singleton)]
[ServiceFilterAttribute]
public class OcrService : SourcesCoreService, IOcrService
{
      private readonly IOcrUtilityService _utility;

      public OcrService(SourcesCoreDependencies coreDependencies, IOcrUtilityService utility) : base(coreDependencies)
      {
            _utility = utility;
      }

      /// <summary>
      /// Unlike most sibling services, this takes no cancellation token. The artifact id, image
      /// bytes, content type and progress handler go to the utility unchanged, and its task is
      /// returned without awaiting.
      /// </summary>
      public Task<OcrResult> PerformOcrAsync(int artifactId, byte[] imageData, string contentType, IProgressHandler progressHandler)
            => _utility.PerformOcrAsync(artifactId, imageData, contentType, progressHandler);

      public ICollection<string> GetSupportedImageTypes() => _utility.GetSupportedImageTypes();
}
