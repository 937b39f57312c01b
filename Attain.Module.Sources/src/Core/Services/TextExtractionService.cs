using Attain.Contract;
using Attain.Core.Contract.Configuration;
using Attain.Module.Sources.Core.Utility;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Attain.Module.Sources.Core.Services;

[ServiceExport(typeof(ITextExtractionService), typeof(ISourcesCoreUtilityService), DependencyScope.Singleton)]
[ServiceFilter()]
public class TextExtractionService : SourcesCoreService, ITextExtractionService
{
      private readonly ITextExtractionUtilityService _utility;

      public TextExtractionService(SourcesCoreDependencies coreDependencies, ITextExtractionUtilityService utility) : base(coreDependencies)
      {
            _utility = utility;
      }

      public Task<TextExtractionResult> ExtractTextAsync(int artifactId, byte[] artifactData, string contentType, IProgressHandler progressHandler, CancellationToken cancellationToken = default)
            => _utility.ExtractTextAsync(artifactId, artifactData, contentType, progressHandler, cancellationToken);

      public ICollection<string> GetSupportedContentTypes() => _utility.GetSupportedContentTypes();
}

/// <summary>
/// Result from text extraction process.
/// </summary>
public sealed class TextExtractionResult
{
      /// <summary>
      /// Artifact ID that was processed.
      /// </summary>
      public int ArtifactId { get; set; }

      /// <summary>
      /// Whether text extraction succeeded.
      /// </summary>
      public bool Success { get; set; }

      /// <summary>
      /// Extracted text content.
      /// </summary>
      public string ExtractedText { get; set; } = string.Empty;

      /// <summary>
      /// Character count of extracted text.
      /// </summary>
      public int CharacterCount { get; set; }

      /// <summary>
      /// Extraction method used.
      /// </summary>
      public string ExtractionMethod { get; set; } = string.Empty;

      /// <summary>
      /// Processing time in milliseconds.
      /// </summary>
      public long ProcessingDurationMs { get; set; }

      /// <summary>
      /// Error message if extraction failed.
      /// </summary>
      public string FailureReason { get; set; } = string.Empty;
}
