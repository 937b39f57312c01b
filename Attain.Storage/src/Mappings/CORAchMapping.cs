/*
 * Configures the CORAch entity for Entity Framework Core. It sets column names and required flags
 * for the scalar properties, four one-to-many link collections keyed by AchId, and two
 * single-column indexes. The VersionableMapping base is built with no arguments, and
 * OnConfigureVersionable adds the entity-specific setup. The columns mirror CORAchHistoryMapping,
 * but here most are required and Title is length-limited and indexed.
 */
using System.Diagnostics.CodeAnalysis;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
[SuppressMessage("ReSharper", "UnusedMember.Global")]
public class CORAchMapping : VersionableMapping<CORAch>, IAttainStorageMapping
{
   public CORAchMapping() : base()
   {
   }

   protected override void OnConfigureVersionable(EntityTypeBuilder<CORAch> builder)
   {
      // A maximum length lets SQL Server store Title as a bounded nvarchar rather than
      // nvarchar(max). That is what allows the IX_Title index below to use it as a key column.
      builder.Property(e => e.Title).HasColumnName("Title").HasMaxLength(896).IsRequired();
      builder.Property(e => e.StartDate).HasColumnName("StartDate").HasColumnType("datetime2");
      builder.Property(e => e.EndDate).HasColumnName("EndDate").HasColumnType("datetime2");
      builder.Property(e => e.NextDate).HasColumnName("NextDate").HasColumnType("datetime2");
      builder.Property(e => e.Description).HasColumnName("Description");
      builder.Property(e => e.Complete).HasColumnName("Complete").IsRequired();
      builder.Property(e => e.Agree).HasColumnName("Agree").IsRequired();
      builder.Property(e => e.AgreeCount).HasColumnName("AgreeCount").IsRequired();
      builder.Property(e => e.Level).HasColumnName("Level").IsRequired();
      builder.Property(e => e.Confirm).HasColumnName("Confirm").IsRequired();
      builder.Property(e => e.InReview).HasColumnName("InReview").IsRequired();
      builder.Property(e => e.Review).HasColumnName("Review");
      builder.Property(e => e.SuggestionCount).HasColumnName("SuggestionCount").IsRequired();
      builder.Property(e => e.WorkspaceId).HasColumnName("WorkspaceId");
      builder.Property(e => e.OriginId).HasColumnName("OriginId");

      // Each link row must reference a CORAch through AchId; since the relationships are required,
      // EF Core by convention cascades deletes from the CORAch to its links.
      builder.HasMany(e => e.AchToIndExplicit).WithOne(x=> x.Ach).HasForeignKey(x => x.AchId).IsRequired();
      builder.HasMany(e => e.AchToNote).WithOne(x=> x.Ach).HasForeignKey(x => x.AchId).IsRequired();
      builder.HasMany(e => e.AchToIndicator).WithOne(x=> x.Ach).HasForeignKey(x => x.AchId).IsRequired();
      builder.HasMany(e => e.AchToDeliverable).WithOne(x=> x.Ach).HasForeignKey(x => x.AchId).IsRequired();

      // Both indexes are non-unique, so duplicate titles or end dates are allowed.
      builder.HasIndex(e => e.Title).HasDatabaseName("IX_Title");
      builder.HasIndex(e => e.EndDate).HasDatabaseName("IX_EndDate");
   }
}
