using System;

namespace Attain.Module.Sources.Core;

/// <summary>
/// Represents metadata for an object stored in S3.
/// </summary>
public class S3ArtifactMetadata
{
    /// <summary>
    /// Gets or sets the size of the object in bytes.
    /// </summary>
    public long Size { get; set; }
    /// <summary>
    /// Gets or sets the content type of the object.
    /// </summary>
    public string ContentType { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the last modified date of the object.
    /// </summary>
    public DateTime LastModified { get; set; }

    /// <summary>
    /// Gets or sets the ETag of the object.
    /// </summary>
    public string ETag { get; set; } = string.Empty;
}
