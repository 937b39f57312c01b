/*
 * Maps AchNetworkHistory under the name AchNetwork_History with the network's title, description,
 * workspace, active flag and settings, none of them marked required. Unlike the live network
 * mapping, it configures no Viewport column.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
public class AchNetworkHistoryMapping : HistoryMapping<AchNetworkHistory>, IAttainStorageMapping
{
    public AchNetworkHistoryMapping() : base("AchNetwork_History") { }

    protected override void OnConfigureHistory(EntityTypeBuilder<AchNetworkHistory> builder)
    {
        // Keeps the same 200-character limit as the live Title column.
        Property(e => e.Title).HasColumnName("Title").HasMaxLength(200);
        Property(e => e.Description).HasColumnName("Description");
        Property(e => e.WorkspaceId).HasColumnName("WorkspaceId");
        Property(e => e.Active).HasColumnName("Active");
        Property(e => e.Settings).HasColumnName("Settings");
    }
}
