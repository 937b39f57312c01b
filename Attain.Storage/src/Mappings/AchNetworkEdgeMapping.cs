/*
 * Maps AchNetworkEdge rows. Each row ties a network to a link named by its kind and id, with a
 * required stubbed flag and an optional point list and style.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
public class AchNetworkEdgeMapping : VersionableMapping<AchNetworkEdge>, IAttainStorageMapping
{
    public AchNetworkEdgeMapping()
    {
    }

    protected override void OnConfigureVersionable(EntityTypeBuilder<AchNetworkEdge> builder)
    {
        Property(e => e.NetworkId).HasColumnName("NetworkId").IsRequired();
        Property(e => e.LinkKind).HasColumnName("LinkKind").IsRequired();
        Property(e => e.LinkId).HasColumnName("LinkId").IsRequired();
        Property(e => e.Stubbed).HasColumnName("Stubbed").IsRequired();
        Property(e => e.Points).HasColumnName("Points");
        Property(e => e.Style).HasColumnName("Style");

        // Because the index is unique, a link appears in at most one edge per network. For
        // example, NetworkId 3, LinkKind 1, LinkId 9 can occur in only one row, while the same
        // link in network 4 is allowed.
        HasIndex(e => new { e.NetworkId, e.LinkKind, e.LinkId })
            .HasDatabaseName("IX_AchNetworkEdge_Link")
            .IsUnique();
    }
}
