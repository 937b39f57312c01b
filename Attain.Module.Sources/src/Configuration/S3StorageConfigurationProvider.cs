/*
 * Builds an S3StorageConfiguration from the sources*s3-* REFSettings. Each call opens its own
 * context and reads all eight settings through SettingsHelper. Any setting that is missing or
 * unreadable is logged and replaced by its default, so the call returns a configuration instead of
 * failing.
 */
using Attain.Contract.Logging;
using Attain.Module.Sources.Storage;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Module.Sources.Configuration;

/// <summary>
/// Reads the S3 storage settings (sources*s3-*) from REFSetting each time they are asked for, so
/// a changed setting takes effect without a restart.
/// </summary>
[Export]
public class S3StorageConfigurationProvider
{
    /// <summary>
    /// A factory rather than a context, so every GetConfiguration call gets a short-lived context
    /// of its own.
    /// </summary>
    private readonly IDbContextFactory<SourcesDbContext> _dbFactory;
    private readonly ILog _log;

    public S3StorageConfigurationProvider(IDbContextFactory<SourcesDbContext> dbFactory, ILog log)
    {
        // A missing factory fails at construction, not at the first read.
        _dbFactory = dbFactory ?? throw new ArgumentNullException(nameof(dbFactory));
        // Null is accepted here, because SettingsHelper only logs through log?.
        _log = log;
    }

    public S3StorageConfiguration GetConfiguration()
    {
        // The context is disposed when the method returns, after all eight reads.
        using var db = _dbFactory.CreateDbContext();
        // The string settings default to null, so a missing service URL, key, region or bucket
        // shows up as null. The defaults are path-style true, HTTPS false and 60 minutes for
        // presigned URLs. For example, if there is no sources*s3-presigned-expiration row, the
        // result is 60 and a warning is logged.
        return new S3StorageConfiguration
        {
            ServiceUrl = SettingsHelper.GetSetting<string>(db, "sources*s3-service-url", null, _log),
            AccessKeyId = SettingsHelper.GetSetting<string>(db, "sources*s3-access-key", null, _log),
            SecretAccessKey = SettingsHelper.GetSetting<string>(db, "sources*s3-secret-key", null, _log),
            Region = SettingsHelper.GetSetting<string>(db, "sources*s3-region", null, _log),
            BucketName = SettingsHelper.GetSetting<string>(db, "sources*s3-bucket-name", null, _log),
            ForcePathStyle = SettingsHelper.GetSetting(db, "sources*s3-force-path-style", true, _log),
            UseHttps = SettingsHelper.GetSetting(db, "sources*s3-use-https", false, _log),
            PreSignedUrlExpirationMinutes = SettingsHelper.GetSetting(db, "sources*s3-presigned-expiration", 60, _log),
        };
    }
}
