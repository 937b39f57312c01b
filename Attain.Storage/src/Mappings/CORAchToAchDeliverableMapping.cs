/*
 * Configures the CORAchToAchDeliverable link entity, which pairs an AchId with a DeliverableId, as
 * a versionable entity whose two columns are required and whose pair is unique.
 */
using System.Diagnostics.CodeAnalysis;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
[SuppressMessage("ReSharper", "UnusedMember.Global")]
public class CORAchToAchDeliverableMapping : VersionableMapping<CORAchToAchDeliverable>, IAttainStorageMapping
{
   public CORAchToAchDeliverableMapping() : base()
   {
   }

   protected override void OnConfigureVersionable(EntityTypeBuilder<CORAchToAchDeliverable> builder)
   {
      builder.Property(e => e.AchId).HasColumnName("AchId").IsRequired();
      builder.Property(e => e.DeliverableId).HasColumnName("DeliverableId").IsRequired();
      
      // The composite unique index stops the same CORAch and deliverable from being linked twice.
      // Both key parts sort ascending, and HasFilter(null) leaves the index with no filter, so
      // uniqueness covers every row.
      builder.HasIndex(e => new { e.AchId, e.DeliverableId })
               .IsUnique().IsDescending(false, false).HasFilter(null)
               .HasDatabaseName("IX_AchToAchDeliverableLink");
   }
}
