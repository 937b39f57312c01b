/*
 * Converts an ArtifactModel into a new SOUArtifact by copying its fields one to one.
 */
using Attain.Module.Sources.Contract.Models;
using Attain.Module.Sources.Storage.Entities;

namespace Attain.Module.Sources.Converters.M2E;

public static class ArtifactModelExtensions
{
    public static SOUArtifact? ToEntity(this ArtifactModel? model)
    {
        // A null model gives null, so callers don't need their own null check.
        if (model is null) return null;

        // Exactly eleven fields are copied, including Id. Every other SOUArtifact member keeps its
        // default.
        return new SOUArtifact
        {
            Id = model.Id,
            SourceId = model.SourceId,
            ArtifactType = model.ArtifactType,
            OriginalUri = model.OriginalUri,
            StoragePath = model.StoragePath,
            ContentHash = model.ContentHash,
            ContentType = model.ContentType,
            FileSize = model.FileSize,
            RetrievedAt = model.RetrievedAt,
            HashAlgorithm = model.HashAlgorithm,
            UploadMethod = model.UploadMethod
        };
    }
}
