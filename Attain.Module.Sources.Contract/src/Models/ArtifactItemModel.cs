/*
 * Describes one stored artifact: where it came from, where it is stored, its content hash and
 * size, when it was retrieved and who created it.
 */
namespace Attain.Module.Sources.Contract.Models;

public class ArtifactItemModel
{
    public int Id { get; set; }
    public int SourceId { get; set; }
    public string ArtifactType { get; set; }
    public string OriginalUri { get; set; }
    public string StoragePath { get; set; }
    public string ContentHash { get; set; }
    /// <summary>
    /// HashAlgorithm and UploadMethod start as empty strings, while the other string properties
    /// start null.
    /// </summary>
    public string HashAlgorithm { get; set; } = string.Empty;
    public string ContentType { get; set; }
    public long FileSize { get; set; }
    public DateTime RetrievedAt { get; set; }
    public string UploadMethod { get; set; } = string.Empty;
    public DateTime CreatedAt { get; set; }
    public int CreatedBy { get; set; }
}
