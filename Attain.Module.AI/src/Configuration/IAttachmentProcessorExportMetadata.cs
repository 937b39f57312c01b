namespace Attain.Module.AI.Configuration;

/// <summary>
/// Metadata of an attachment processor export: the file type it handles.
/// </summary>
public interface IAttachmentProcessorExportMetadata
{
    string FileType { get; }
}
