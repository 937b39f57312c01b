/*
 * Maps the CORAchToAchDeliverableHistory link entity to the CORAchToAchDeliverable_History table
 * through the LinkHistoryMapping base, naming its two identifier columns.
 */
using Attain.Storage.Contract;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
public class CORAchToAchDeliverableHistoryMapping : LinkHistoryMapping<CORAchToAchDeliverableHistory>, IAttainStorageMapping
{
   public CORAchToAchDeliverableHistoryMapping() : base("CORAchToAchDeliverable_History")
   {
   }

   /// <summary>
   /// Neither column is required and no unique index is set, unlike CORAchToAchDeliverableMapping,
   /// so a pair may repeat across rows.
   /// </summary>
   protected override void OnConfigureLinkHistory(EntityTypeBuilder<CORAchToAchDeliverableHistory> builder)
   {
      builder.Property(e => e.AchId).HasColumnName("AchId");
      builder.Property(e => e.DeliverableId).HasColumnName("DeliverableId");
   }
}
