/*
 * Maps the CORAchToAchHistory entity to the CORAchToAch_History table through LinkHistoryMapping,
 * naming the child, parent and link type columns.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
public class CORAchToAchHistoryMapping : LinkHistoryMapping<CORAchToAchHistory>, IAttainStorageMapping
{
   public CORAchToAchHistoryMapping() : base("CORAchToAch_History")
   {
   }

   /// <summary>
   /// The columns match CORAchToAchMapping but without its unique index, so repeated child and
   /// parent pairs are allowed here.
   /// </summary>
   protected override void OnConfigureLinkHistory(EntityTypeBuilder<CORAchToAchHistory> builder)
   {
      builder.Property(e => e.ChildId).HasColumnName("ChildId");
      builder.Property(e => e.ParentId).HasColumnName("ParentId");
      builder.Property(e => e.LinkTypeId).HasColumnName("LinkTypeId");
   }
}
