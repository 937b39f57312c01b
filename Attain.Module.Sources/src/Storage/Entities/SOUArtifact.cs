using Attain.Storage.Contract;
using System.ComponentModel.DataAnnotations.Schema;

namespace Attain.Module.Sources.Storage.Entities;

/// <summary>
/// Represents a source artifact, such as a file or URL. Artifacts are associated with sources and record metadata about the content and retrieval process.
/// </summary>
public class SOUArtifact : SharedVersionable<int>
{
    public int Id { get; set; }

    /// <summary>
    /// Foreign key to SOUSource.
    /// </summary>
    [ForeignKey("Source")]
    public int SourceId { get; set; }

    /// <summary>
    /// Navigation property to SOUSource.
    /// </summary>
    public virtual SOUSource Source { get; set; } = null!;

    /// <summary>
    /// '01' = File, '02' = URL, '03' = Note.
    /// </summary>
    public string? ArtifactType { get; set; }

    /// <summary>
    /// Original file name or URL. This is not the URL that leads to this resource on this server.
    /// </summary>
    public string? OriginalUri { get; set; }

    /// <summary>
    /// Storage path or cloud URI. This is the URL relative to this server for this resource. This will be the key/ID in the object storage.
    /// </summary>
    public string? StoragePath { get; set; }

    /// <summary>
    /// SHA-256 hash of content.
    /// </summary>
    public string? ContentHash { get; set; }

    /// <summary>
    /// MIME type.
    /// </summary>
    public string? ContentType { get; set; }

    /// <summary>
    /// File size in bytes.
    /// </summary>
    public long FileSize { get; set; }

    /// <summary>
    /// When content was fetched/captured.
    /// </summary>
    public DateTime RetrievedAt { get; set; }  // UTC

    /// <summary>
    /// Hash algorithm used (typically "SHA-256").
    /// </summary>
    public string HashAlgorithm { get; set; }

    /// <summary>
    /// 'Direct' or 'Multipart', null if not file.
    /// </summary>
    public string? UploadMethod { get; set; }

    /// <summary>
    /// Navigation property to artifact texts.
    /// </summary>
    public virtual ICollection<SOUArtifactText> ArtifactTexts { get; set; } = null!;

    /// <summary>
    /// Navigation property to access logs.
    /// </summary>
    public virtual ICollection<SOUArtifactAccessLog> AccessLogs { get; set; } = null!;
}
