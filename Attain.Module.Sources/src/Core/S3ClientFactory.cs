using System;
using Amazon;
using Amazon.Runtime;
using Amazon.S3;
using Attain.Module.Sources.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Module.Sources.Core;

/// <summary>
/// Creates configured <see cref="IAmazonS3"/> clients for artifact storage operations.
/// </summary>
[Export]
public class S3ClientFactory
{
    private readonly S3StorageConfigurationProvider _configProvider;

    public S3ClientFactory(S3StorageConfigurationProvider configProvider)
    {
        _configProvider = configProvider ?? throw new ArgumentNullException(nameof(configProvider));
    }

    /// <summary>
    /// Creates a new <see cref="IAmazonS3"/> client using the effective configuration.
    /// </summary>
    public IAmazonS3 CreateClient()
    {
        var config = _configProvider.GetConfiguration();

        var credentials = new BasicAWSCredentials(
            config.AccessKeyId,
            config.SecretAccessKey);

        var amazonS3Config = new AmazonS3Config
        {
            ServiceURL = config.ServiceUrl,
            ForcePathStyle = config.ForcePathStyle,
            UseHttp = !config.UseHttps
        };

        // Only set region explicitly if there is no explicit ServiceUrl and a region is configured.
        if (string.IsNullOrWhiteSpace(config.ServiceUrl) && !string.IsNullOrWhiteSpace(config.Region))
        {
            amazonS3Config.RegionEndpoint = RegionEndpoint.GetBySystemName(config.Region);
        }

        return new AmazonS3Client(credentials, amazonS3Config);
    }
}
