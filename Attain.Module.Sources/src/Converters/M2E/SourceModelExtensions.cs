/*
 * Converts a SourceModel into a new SOUSource, reducing its lookup objects to their ids.
 */
using Attain.Module.Sources.Contract.Models;
using Attain.Module.Sources.Storage.Entities;

namespace Attain.Module.Sources.Converters.M2E;

public static class SourceModelExtensions
{
    public static SOUSource? ToEntity(this SourceModel? model)
    {
        // A null model gives null.
        if (model is null) return null;

        // A missing lookup becomes id 0. For example, a model whose Status is null gets StatusId
        // 0, and likewise for SourceType and AuthorityLevel.
        return new SOUSource
        {
            Id = model.Id,
            Title = model.Title,
            Description = model.Description,
            SourceTypeId = model.SourceType?.Id ?? 0,
            StatusId = model.Status?.Id ?? 0,
            AuthorityLevelId = model.AuthorityLevel?.Id ?? 0
        };
    }
}
