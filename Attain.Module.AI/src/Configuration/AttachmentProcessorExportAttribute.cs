/*
 * Marks a class with a single file type and exposes it through the export metadata interface.
 */
using System;

namespace Attain.Module.AI.Configuration;

[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
public sealed class AttachmentProcessorExportAttribute : Attribute, IAttachmentProcessorExportMetadata
{
    public string FileType { get; }

    public AttachmentProcessorExportAttribute(string fileType)
    {
        // Null, empty and all-whitespace values are rejected here, so FileType is never blank once
        // the attribute exists.
        if (string.IsNullOrWhiteSpace(fileType))
        {
            throw new ArgumentException("File type cannot be null or whitespace.", nameof(fileType));
        }
        FileType = fileType;
    }
}
