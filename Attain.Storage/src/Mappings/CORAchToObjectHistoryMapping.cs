/*
 * Maps CORAchToObjectHistory onto CORAchToObject_History through LinkHistoryMapping, which
 * receives the table name and calls OnConfigureLinkHistory. Besides the two keys, the link's Guid
 * is recorded, and none of the three is marked required here.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
public class CORAchToObjectHistoryMapping : LinkHistoryMapping<CORAchToObjectHistory>, IAttainStorageMapping
{
    public CORAchToObjectHistoryMapping() : base("CORAchToObject_History") { }

    protected override void OnConfigureLinkHistory(EntityTypeBuilder<CORAchToObjectHistory> builder)
    {
        builder.Property(e => e.Guid)
               .HasColumnName("Guid");

        builder.Property(e => e.AchId)
               .HasColumnName("AchId");

        builder.Property(e => e.ObjectId)
               .HasColumnName("ObjectId");
    }
}
