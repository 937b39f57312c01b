namespace Attain.Module.Sources.Contract.Services
{
    /// <summary>
    /// Service for classifying artifacts by their extraction complexity.
    /// </summary>
    public interface IArtifactClassifierService
    {
        /// <summary>
        /// Classifies an artifact based on its content type and optional content inspection.
        /// </summary>
        /// <param name="contentType">The content type (MIME type) of the artifact</param>
        /// <param name="artifactType">The type of artifact (Document, Web, Image, Audio, etc.)</param>
        /// <param name="contentSample">Optional sample of content for deeper inspection</param>
        /// <returns>The extraction classification type</returns>
        ArtifactExtractionType ClassifyArtifact(
            string contentType,
            string artifactType,
            byte[]? contentSample = null);

        /// <summary>
        /// Gets all supported content types.
        /// </summary>
        /// <returns>Collection of supported MIME types</returns>
        ICollection<string> GetSupportedContentTypes();
    }

    /// <summary>
    /// Classification of artifacts by extraction complexity.
    /// </summary>
    public enum ArtifactExtractionType
    {
        /// <summary>
        /// Text-native artifacts that can be extracted directly without OCR.
        /// Examples: .txt, .md, .json, .csv, and actual PDF text content
        /// </summary>
        TextNative = 0,
        
        /// <summary>
        /// Image-based artifacts requiring OCR for text extraction.
        /// Examples: .png, .jpg, .jpeg, .tiff, and scanned PDFs
        /// </summary>
        ImageBased = 1,
        
        /// <summary>
        /// Unsupported artifact types that cannot be processed for text extraction.
        /// Examples: Video files, executables, archives
        /// </summary>
        Unsupported = 2
    }
}
