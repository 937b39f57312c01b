/*
 * Declares storage of artifact files: upload, download, delete, existence and metadata lookups, an
 * availability check, and pre-signed URLs. Uploads and pre-signed uploads are addressed by
 * artifact id and file name, while the other operations take a storage path string.
 * BuildStoragePath derives such a string from the same id and file name pair.
 */
namespace Attain.Module.Sources.Core;

public interface IS3FileStorageService
{
    Task<string> UploadArtifactAsync(
        int artifactId,
        string fileName,
        string contentType,
        Stream fileStream,
        CancellationToken cancellationToken = default);

    Task<Stream> DownloadArtifactAsync(
        string storagePath,
        CancellationToken cancellationToken = default);

    Task DeleteArtifactAsync(
        string storagePath,
        CancellationToken cancellationToken = default);

    Task<bool> ArtifactExistsAsync(
        string storagePath,
        CancellationToken cancellationToken = default);

    Task<bool> IsAvailableAsync(
        CancellationToken cancellationToken = default);

    /// <summary>
    /// URL generation is synchronous, unlike the other operations. A null expiration leaves the
    /// lifetime to the implementation.
    /// </summary>
    string GeneratePreSignedUploadUrl(
        int artifactId,
        string fileName,
        string contentType,
        int? expirationMinutes = null);

    string GeneratePreSignedDownloadUrl(
        string storagePath,
        int? expirationMinutes = null);

    Task<S3ArtifactMetadata> GetArtifactMetadataAsync(
        string storagePath,
        CancellationToken cancellationToken = default);

    string BuildStoragePath(
        int artifactId,
        string fileName);
}
