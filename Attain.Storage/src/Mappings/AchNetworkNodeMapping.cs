/*
 * Maps AchNetworkNode, a node placed at X,Y in a network that refers to exactly one of three item
 * ids. A check constraint enforces that one-item rule, and filtered unique indexes stop any item
 * from appearing twice in the same network.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
public class AchNetworkNodeMapping : VersionableMapping<AchNetworkNode>, IAttainStorageMapping
{
    public AchNetworkNodeMapping()
    {
    }

    protected override void OnConfigureVersionable(EntityTypeBuilder<AchNetworkNode> builder)
    {
        Property(e => e.NetworkId).HasColumnName("NetworkId").IsRequired();
        Property(e => e.AchId).HasColumnName("AchId");
        Property(e => e.IndId).HasColumnName("IndId");
        Property(e => e.OrgId).HasColumnName("OrgId");
        Property(e => e.X).HasColumnName("X").IsRequired();
        Property(e => e.Y).HasColumnName("Y").IsRequired();
        Property(e => e.Style).HasColumnName("Style");

        // Each non-null id adds 1 to the sum, and the sum must equal 1. AchId 5 with IndId and
        // OrgId null gives 1 and passes, while AchId and OrgId both set gives 2 and is rejected.
        builder.ToTable(t => t.HasCheckConstraint(
            "CK_AchNetworkNode_OneItem",
            "(CASE WHEN [AchId] IS NULL THEN 0 ELSE 1 END + CASE WHEN [IndId] IS NULL THEN 0 ELSE 1 END + CASE WHEN [OrgId] IS NULL THEN 0 ELSE 1 END) = 1"
        ));

        // Plain index for fetching all nodes of a network.
        HasIndex(e => e.NetworkId)
            .HasDatabaseName("IX_AchNetworkNode_Network");

        // The filter leaves out rows whose AchId is null, so the nodes holding other kinds of
        // items do not collide with each other. The Ind and Org indexes below follow the same
        // pattern.
        HasIndex(e => new { e.NetworkId, e.AchId })
            .HasDatabaseName("IX_AchNetworkNode_Ach")
            .HasFilter("[AchId] IS NOT NULL")
            .IsUnique();

        HasIndex(e => new { e.NetworkId, e.IndId })
            .HasDatabaseName("IX_AchNetworkNode_Ind")
            .HasFilter("[IndId] IS NOT NULL")
            .IsUnique();

        HasIndex(e => new { e.NetworkId, e.OrgId })
            .HasDatabaseName("IX_AchNetworkNode_Org")
            .HasFilter("[OrgId] IS NOT NULL")
            .IsUnique();
    }
}
