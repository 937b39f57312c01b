/*
 * Stores, fetches, removes and inspects source artifacts as objects in one configured S3 bucket,
 * and issues time-limited pre-signed URLs for direct PUT and GET. Every operation resolves and
 * validates the bucket name through GetBucketName and opens its own client from S3ClientFactory,
 * disposing it when the operation ends, so no client is kept between calls. Uploads first run
 * EnsureBucketExistsAsync, then write under the key from BuildStoragePath and return that key.
 * Callers pass that key back as storagePath to the download, delete, existence and metadata
 * methods.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.S3.Util;
using Attain.Contract.Logging;
using Attain.Core.Contract.Configuration;
using Attain.Module.Sources.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Module.Sources.Core;

/// <summary>
/// S3-backed file storage service for source artifacts.
/// Implements the extended <see cref="IS3FileStorageService"/> interface to support
/// artifact-id centric object keys and direct upload via pre-signed URLs.
/// </summary>
[ServiceExport(typeof(IS3FileStorageService), typeof(ISourcesCoreUtilityService))]
[ServiceFilter]
public class S3FileStorageService : IS3FileStorageService
{
    /// <summary>
    /// Supplies a new client for each operation; this class disposes every client it receives
    /// before the method returns.
    /// </summary>
    private readonly S3ClientFactory _clientFactory;
    /// <summary>
    /// Read again on each call for the bucket name, the HTTPS flag and the default pre-signed URL
    /// lifetime.
    /// </summary>
    private readonly S3StorageConfigurationProvider _configProvider;
    private readonly ILog _log;

    public S3FileStorageService(
        S3ClientFactory clientFactory,
        S3StorageConfigurationProvider configProvider,
        ILog log)
    {
        _clientFactory = clientFactory ?? throw new ArgumentNullException(nameof(clientFactory));
        _configProvider = configProvider ?? throw new ArgumentNullException(nameof(configProvider));
        _log = log ?? throw new ArgumentNullException(nameof(log));
    }

    /// <inheritdoc />
    public string BuildStoragePath(int artifactId, string fileName)
    {
        // Delegate to central helper so all storage paths are consistently formatted.
        return S3BucketNameHelper.BuildObjectKey(artifactId, fileName);
    }

    /// <inheritdoc />
    public async Task<string> UploadArtifactAsync(int artifactId, string fileName, string contentType, Stream fileStream, CancellationToken cancellationToken = default)
    {
        // Runs on its own short-lived client before the upload client exists; if the bucket cannot
        // be confirmed or created, the upload stops with InvalidOperationException.
        await EnsureBucketExistsAsync(cancellationToken);
        using var client = _clientFactory.CreateClient();
        // For example, artifact 42 with "my report.pdf" gives the key "42/my_report.pdf"; a
        // non-positive id or a blank name throws here.
        var objectKey = BuildStoragePath(artifactId, fileName);
        var bucketName = GetBucketName();

        var request = new PutObjectRequest
        {
            BucketName = bucketName,
            Key = objectKey,
            InputStream = fileStream,
            ContentType = contentType
        };

        await client.PutObjectAsync(request, cancellationToken);

        // This key is the storagePath that later download, delete and metadata calls expect.
        return objectKey;
    }

    /// <inheritdoc />
    public async Task<Stream> DownloadArtifactAsync(string storagePath, CancellationToken cancellationToken = default)
    {
        using var client = _clientFactory.CreateClient();
        var bucketName = GetBucketName();

        var request = new GetObjectRequest
        {
            BucketName = bucketName,
            Key = storagePath
        };

        // The body is copied into memory because the response and client are disposed when the
        // method returns, which closes the network stream; the whole object is held in RAM.
        using var response = await client.GetObjectAsync(request, cancellationToken);
        var memory = new MemoryStream();
        await response.ResponseStream.CopyToAsync(memory, cancellationToken);
        // Rewound so the caller reads from the start; the caller owns and must dispose the
        // returned stream.
        memory.Position = 0;
        return memory;
    }

    /// <inheritdoc />
    public async Task DeleteArtifactAsync(string storagePath, CancellationToken cancellationToken = default)
    {
        using var client = _clientFactory.CreateClient();
        var bucketName = GetBucketName();

        var request = new DeleteObjectRequest
        {
            BucketName = bucketName,
            Key = storagePath
        };

        await client.DeleteObjectAsync(request, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<bool> ArtifactExistsAsync(string storagePath, CancellationToken cancellationToken = default)
    {
        using var client = _clientFactory.CreateClient();
        var bucketName = GetBucketName();

        try
        {
            // Only a 404 maps to false; access errors and other failures propagate as exceptions.
            await client.GetObjectMetadataAsync(bucketName, storagePath, cancellationToken);
            return true;
        }
        catch (AmazonS3Exception ex) when (ex.StatusCode == HttpStatusCode.NotFound)
        {
            return false;
        }
    }

    /// <inheritdoc />
    public async Task<bool> IsAvailableAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            using var client = _clientFactory.CreateClient();
            var bucketName = GetBucketName();

            // Reachability check; the bucket itself is created on demand before upload.
            await AmazonS3Util.DoesS3BucketExistV2Async(client, bucketName);
            // True means the request completed, whether or not the bucket exists yet.
            return true;
        }
        catch (AmazonS3Exception ex)
        {
            // S3 service errors are logged as warnings; any other exception is logged as an error,
            // and both yield false.
            _log.Warning(ex, "S3 storage unavailable: {0}", ex.Message);
            return false;
        }
        catch (Exception ex)
        {
            // Don't let unexpected exceptions propagate to module resolution pipeline.
            _log.Error(ex, "Unexpected error checking S3 availability.");
            return false;
        }
    }

    /// <inheritdoc />
    public string GeneratePreSignedUploadUrl(int artifactId, string fileName, string contentType, int? expirationMinutes = null)
    {
        // Arguments are checked before any configuration or client work, so bad input fails
        // without touching S3.
        if (artifactId <= 0)
            throw new ArgumentOutOfRangeException(nameof(artifactId), artifactId, "Artifact id must be positive.");

        ArgumentException.ThrowIfNullOrWhiteSpace(fileName, nameof(fileName));
        ArgumentException.ThrowIfNullOrWhiteSpace(contentType, nameof(contentType));

        var config = _configProvider.GetConfiguration();
        using var client = _clientFactory.CreateClient();
        var bucketName = GetBucketName();
        var objectKey = BuildStoragePath(artifactId, fileName);
        // A null expirationMinutes falls back to the configured default; passing 15 makes the URL
        // expire 15 minutes after the current UTC time.
        var expiresAt = DateTime.UtcNow.AddMinutes(expirationMinutes ?? config.PreSignedUrlExpirationMinutes);

        // ContentType is signed into the URL, so the uploader's PUT must send the same
        // Content-Type header; no bucket check runs here, so the bucket must already exist.
        var request = new GetPreSignedUrlRequest
        {
            BucketName = bucketName,
            Key = objectKey,
            Verb = HttpVerb.PUT,
            Expires = expiresAt,
            Protocol = config.UseHttps ? Protocol.HTTPS : Protocol.HTTP,
            ContentType = contentType
        };

        return client.GetPreSignedURL(request);
    }

    /// <inheritdoc />
    public string GeneratePreSignedDownloadUrl(string storagePath, int? expirationMinutes = null)
    {
        // The key is used as given, not rebuilt or sanitized, so it is expected to be a key from
        // UploadArtifactAsync or BuildStoragePath.
        System.ArgumentException.ThrowIfNullOrWhiteSpace(storagePath, nameof(storagePath));

        var config = _configProvider.GetConfiguration();
        using var client = _clientFactory.CreateClient();
        var bucketName = GetBucketName();
        var expiresAt = DateTime.UtcNow.AddMinutes(expirationMinutes ?? config.PreSignedUrlExpirationMinutes);

        var request = new GetPreSignedUrlRequest
        {
            BucketName = bucketName,
            Key = storagePath,
            Verb = HttpVerb.GET,
            Expires = expiresAt,
            Protocol = config.UseHttps ? Protocol.HTTPS : Protocol.HTTP
        };

        return client.GetPreSignedURL(request);
    }

    /// <inheritdoc />
    public async Task<S3ArtifactMetadata> GetArtifactMetadataAsync(string storagePath, CancellationToken cancellationToken = default)
    {
        System.ArgumentException.ThrowIfNullOrWhiteSpace(storagePath, nameof(storagePath));

        using var client = _clientFactory.CreateClient();
        var bucketName = GetBucketName();

        // Unlike ArtifactExistsAsync, a missing object surfaces here as an AmazonS3Exception.
        var response = await client.GetObjectMetadataAsync(bucketName, storagePath, cancellationToken);

        // Missing header values become empty strings, and a missing LastModified becomes
        // DateTime.MinValue.
        return new S3ArtifactMetadata
        {
            Size = response.ContentLength,
            ContentType = response.Headers.ContentType ?? string.Empty,
            LastModified = response.LastModified.GetValueOrDefault(),
            ETag = response.ETag ?? string.Empty
        };
    }

    /// <summary>
    /// Ensures the configured bucket exists, creating it if necessary.
    /// </summary>
    private async Task EnsureBucketExistsAsync(CancellationToken cancellationToken)
    {
        using var client = _clientFactory.CreateClient();
        var bucketName = GetBucketName();

        try
        {
            // The check and the create are separate requests, so another writer may create the
            // bucket in between; the resulting 409 Conflict is treated as success.
            var exists = await AmazonS3Util.DoesS3BucketExistV2Async(client, bucketName);
            if (!exists)
            {
                await client.PutBucketAsync(new PutBucketRequest
                {
                    BucketName = bucketName,
                    UseClientRegion = false
                }, cancellationToken);
            }
        }
        catch (AmazonS3Exception ex) when (ex.StatusCode == HttpStatusCode.Conflict)
        {
            // Bucket already exists, ignore
        }
        catch (AmazonS3Exception ex)
        {
            // Other S3 failures are wrapped so callers see one exception type; non-S3 exceptions
            // pass through unchanged.
            throw new InvalidOperationException($"Failed to ensure S3 bucket '{bucketName}' exists.", ex);
        }
    }

    private string GetBucketName()
    {
        var config = _configProvider.GetConfiguration();
        if (string.IsNullOrWhiteSpace(config.BucketName))
        {
            throw new InvalidOperationException("S3 bucket name is not configured. Set 'sources*s3-bucket-name' in REFSetting.");
        }

        if (!S3BucketNameHelper.IsValidBucketName(config.BucketName))
        {
            throw new InvalidOperationException($"Configured bucket name '{config.BucketName}' is not a valid S3 bucket name.");
        }

        return config.BucketName;
    }
}
