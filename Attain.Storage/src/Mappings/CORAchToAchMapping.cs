/*
 * Configures the CORAchToAch entity, a link holding ChildId, ParentId and LinkTypeId, as a
 * versionable entity with a unique index on the child and parent pair.
 */
using System.Diagnostics.CodeAnalysis;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
[SuppressMessage("ReSharper", "UnusedMember.Global")]
public class CORAchToAchMapping : VersionableMapping<CORAchToAch>, IAttainStorageMapping
{
   public CORAchToAchMapping() : base()
   {
   }

   protected override void OnConfigureVersionable(EntityTypeBuilder<CORAchToAch> builder)
   {
      // Unlike the other live link mappings here, these columns are not marked required.
      builder.Property(e => e.ChildId).HasColumnName("ChildId");
      builder.Property(e => e.ParentId).HasColumnName("ParentId");
      builder.Property(e => e.LinkTypeId).HasColumnName("LinkTypeId");
      
      // Uniqueness covers ChildId and ParentId only, so a pair cannot be linked twice even with a
      // different LinkTypeId. HasFilter(null) keeps the index unfiltered even if these columns are
      // nullable.
      builder.HasIndex(e => new { e.ChildId, e.ParentId })
               .IsUnique().IsDescending(false, false).HasFilter(null)
               .HasDatabaseName("IX_AchToAchLink");
   }
}
