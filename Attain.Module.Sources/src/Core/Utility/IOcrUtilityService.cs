using Attain.Core.Contract;
using Attain.Module.Sources.Contract.Services;

namespace Attain.Module.Sources.Core.Utility;

/// <summary>
/// Utility service for performing OCR operations.
/// </summary>
public interface IOcrUtilityService : ISourcesCoreUtilityService, IServiceWithCache
{
    /// <summary>
    /// Perform OCR on image data to extract text for a source.
    /// </summary>
    /// <param name="artifactId">The Id of the source image artifact to OCR.</param>
    /// <param name="imageData">The image bytes to OCR.</param>
    /// <param name="contentType">The content type of the image.</param>
    /// <param name="progressHandler">Gets progress updates on extraction.</param>
    Task<OcrResult> PerformOcrAsync(int artifactId, byte[] imageData, string contentType, Attain.Contract.IProgressHandler progressHandler);
    
    /// <summary>
    /// Gets a list of supported image content types for OCR.
    /// </summary>
    ICollection<string> GetSupportedImageTypes();
}
