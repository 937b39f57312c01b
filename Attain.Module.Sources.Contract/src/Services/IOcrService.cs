using Attain.Contract;

namespace Attain.Module.Sources.Contract.Services
{
    /// <summary>
    /// Service for performing Optical Character Recognition (OCR) on image-based artifacts.
    /// </summary>
    public interface IOcrService
    {
        /// <summary>
        /// Performs OCR on an image artifact and extracts text content.
        /// </summary>
        /// <param name="artifactId">ID of the artifact being processed</param>
        /// <param name="imageData">Raw image bytes</param>
        /// <param name="contentType">MIME type of the image</param>
        /// <param name="progressHandler">Optional handler for progress reporting</param>
        /// <returns>OCR result containing extracted text and metadata</returns>
        Task<OcrResult> PerformOcrAsync(
            int artifactId, 
            byte[] imageData, 
            string contentType,
            IProgressHandler progressHandler);

        /// <summary>
        /// Gets all supported image content types.
        /// </summary>
        /// <returns>Collection of supported MIME types</returns>
        ICollection<string> GetSupportedImageTypes();
    }

    /// <summary>
    /// Result of an OCR operation.
    /// </summary>
    public class OcrResult
    {
        /// <summary>
        /// ID of the artifact that was processed.
        /// </summary>
        public int ArtifactId { get; set; }

        /// <summary>
        /// Extracted text content.
        /// </summary>
        public string ExtractedText { get; set; }

        /// <summary>
        /// Method used for extraction.
        /// </summary>
        public string ExtractionMethod { get; set; }

        /// <summary>
        /// Indicates whether the OCR operation succeeded.
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// Failure reason if OCR failed.
        /// </summary>
        public string FailureReason { get; set; }

        /// <summary>
        /// Number of characters extracted.
        /// </summary>
        public int CharacterCount { get; set; }

        /// <summary>
        /// Duration of OCR processing in milliseconds.
        /// </summary>
        public long ProcessingDurationMs { get; set; }
    }
}
