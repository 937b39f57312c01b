/*
 * Configures the CORAchToAchIndicator link entity, which pairs an AchId with an IndicatorId, as a
 * versionable entity whose two columns are required and whose pair is unique.
 */
using System.Diagnostics.CodeAnalysis;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
[SuppressMessage("ReSharper", "UnusedMember.Global")]
public class CORAchToAchIndicatorMapping : VersionableMapping<CORAchToAchIndicator>, IAttainStorageMapping
{
   public CORAchToAchIndicatorMapping() : base()
   {
   }

   protected override void OnConfigureVersionable(EntityTypeBuilder<CORAchToAchIndicator> builder)
   {
      builder.Property(e => e.AchId).HasColumnName("AchId").IsRequired();
      builder.Property(e => e.IndicatorId).HasColumnName("IndicatorId").IsRequired();
      
      // The unique composite index rejects a second link between the same CORAch and indicator.
      // Both parts sort ascending, and HasFilter(null) leaves the index unfiltered, so the rule
      // covers every row.
      builder.HasIndex(e => new { e.AchId, e.IndicatorId })
               .IsUnique().IsDescending(false, false).HasFilter(null)
               .HasDatabaseName("IX_AchToAchIndicatorLink");
   }
}
