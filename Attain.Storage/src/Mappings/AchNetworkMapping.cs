/*
 * Maps the live AchNetwork entity: a required title of at most 200 characters, a required active
 * flag, and an optional description, workspace, settings and viewport.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
public class AchNetworkMapping : VersionableMapping<AchNetwork>, IAttainStorageMapping
{
    public AchNetworkMapping()
    {
    }

    protected override void OnConfigureVersionable(EntityTypeBuilder<AchNetwork> builder)
    {
        Property(e => e.Title).HasColumnName("Title").HasMaxLength(200).IsRequired();
        Property(e => e.Description).HasColumnName("Description");
        Property(e => e.WorkspaceId).HasColumnName("WorkspaceId");
        Property(e => e.Active).HasColumnName("Active").IsRequired();
        Property(e => e.Settings).HasColumnName("Settings");
        Property(e => e.Viewport).HasColumnName("Viewport");

        // This index is not unique and is led by Active, so lookups that filter on the active
        // flag, alone or together with a workspace, can seek on it.
        HasIndex(e => new { e.Active, e.WorkspaceId })
            .HasDatabaseName("IX_AchNetwork_Active");
    }
}
