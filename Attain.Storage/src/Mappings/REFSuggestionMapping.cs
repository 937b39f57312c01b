/*
 * Maps REFSuggestion as a versionable entity with three required columns and a unique InternalRef
 * of up to 60 characters.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

/// <summary>
/// No constructor is declared, so the base's parameterless constructor runs, and this class passes
/// it no DbItems entry or key selector.
/// </summary>
[StorageExport(typeof(IAttainStorageMapping))]
public class REFSuggestionMapping : VersionableMapping<REFSuggestion>, IAttainStorageMapping
{
    protected override void OnConfigureVersionable(EntityTypeBuilder<REFSuggestion> builder)
    {
        builder.Property(e => e.InternalRef).HasColumnName(nameof(REFSuggestion.InternalRef)).HasMaxLength(60).IsRequired();
        builder.Property(e => e.Title).HasColumnName(nameof(REFSuggestion.Title)).IsRequired();
        builder.Property(e => e.Active).HasColumnName(nameof(REFSuggestion.Active)).IsRequired();
        // IX_SuggestionInternalId rejects a second suggestion whose InternalRef already exists.
        builder.HasIndex(e => e.InternalRef).HasDatabaseName("IX_SuggestionInternalId").IsUnique();
    }
}
