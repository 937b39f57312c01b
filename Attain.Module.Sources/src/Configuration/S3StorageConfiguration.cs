namespace Attain.Module.Sources.Configuration;

/// <summary>
/// Effective S3 settings of the artifact storage (the sources*s3-* REFSettings).
/// </summary>
public class S3StorageConfiguration
{
    public string ServiceUrl { get; set; }
    public string AccessKeyId { get; set; }
    public string SecretAccessKey { get; set; }
    public string Region { get; set; }
    public string BucketName { get; set; }
    public bool ForcePathStyle { get; set; }
    public bool UseHttps { get; set; }
    public int PreSignedUrlExpirationMinutes { get; set; }
}
