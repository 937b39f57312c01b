/*
 * Maps the CORAchToAchIndicatorHistory entity to the CORAchToAchIndicator_History table through
 * LinkHistoryMapping, naming its AchId and IndicatorId columns.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
public class CORAchToAchIndicatorHistoryMapping : LinkHistoryMapping<CORAchToAchIndicatorHistory>, IAttainStorageMapping
{
   public CORAchToAchIndicatorHistoryMapping() : base("CORAchToAchIndicator_History")
   {
   }

   /// <summary>
   /// No column is required and no unique index is defined, so rows need not be unique per AchId
   /// and IndicatorId pair.
   /// </summary>
   protected override void OnConfigureLinkHistory(EntityTypeBuilder<CORAchToAchIndicatorHistory> builder)
   {
      builder.Property(e => e.AchId).HasColumnName("AchId");
      builder.Property(e => e.IndicatorId).HasColumnName("IndicatorId");
   }
}
