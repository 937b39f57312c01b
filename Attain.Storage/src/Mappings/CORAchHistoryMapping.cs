/*
 * Maps the CORAchHistory entity to the CORAch_History table for Entity Framework Core, giving each
 * property an explicitly named column. The constructor passes the table name to the HistoryMapping
 * base, and the OnConfigureHistory override adds the per-property setup.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
public class CORAchHistoryMapping : HistoryMapping<CORAchHistory>, IAttainStorageMapping
{
   public CORAchHistoryMapping() : base("CORAch_History")
   {
   }

   /// <summary>
   /// No property here is marked required or length-limited, and no index is declared, unlike
   /// CORAchMapping, so column nullability follows the property types alone.
   /// </summary>
   protected override void OnConfigureHistory(EntityTypeBuilder<CORAchHistory> builder)
   {
      builder.Property(e => e.Title).HasColumnName("Title");
      // datetime2 is the SQL Server type with wider range and finer precision than datetime;
      // CORAchMapping uses the same type, so copied dates keep their precision.
      builder.Property(e => e.StartDate).HasColumnName("StartDate").HasColumnType("datetime2");
      builder.Property(e => e.EndDate).HasColumnName("EndDate").HasColumnType("datetime2");
      builder.Property(e => e.NextDate).HasColumnName("NextDate").HasColumnType("datetime2");
      builder.Property(e => e.Description).HasColumnName("Description");
      builder.Property(e => e.Complete).HasColumnName("Complete");
      builder.Property(e => e.Agree).HasColumnName("Agree");
      builder.Property(e => e.AgreeCount).HasColumnName("AgreeCount");
      builder.Property(e => e.Level).HasColumnName("Level");
      builder.Property(e => e.Confirm).HasColumnName("Confirm");
      builder.Property(e => e.InReview).HasColumnName("InReview");
      builder.Property(e => e.Review).HasColumnName("Review");
      builder.Property(e => e.SuggestionCount).HasColumnName("SuggestionCount");
      builder.Property(e => e.WorkspaceId).HasColumnName("WorkspaceId");
      builder.Property(e => e.OriginId).HasColumnName("OriginId");
   }
}
