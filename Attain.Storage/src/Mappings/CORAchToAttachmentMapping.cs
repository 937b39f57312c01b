/*
 * Configures the CORAchToAttachment link entity, which pairs an AchId with an AttachmentId, as a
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
public class CORAchToAttachmentMapping : VersionableMapping<CORAchToAttachment>, IAttainStorageMapping
{
   public CORAchToAttachmentMapping() : base()
   {
   }

   protected override void OnConfigureVersionable(EntityTypeBuilder<CORAchToAttachment> builder)
   {
      builder.Property(e => e.AchId).HasColumnName("AchId").IsRequired();
      builder.Property(e => e.AttachmentId).HasColumnName("AttachmentId").IsRequired();
      
      // The unique index stops one attachment from being linked to the same CORAch twice. Both
      // parts sort ascending, and HasFilter(null) leaves the index unfiltered, so every row is
      // checked.
      builder.HasIndex(e => new { e.AchId, e.AttachmentId })
               .IsUnique().IsDescending(false, false).HasFilter(null)
               .HasDatabaseName("IX_AchToAttLink");
   }
}
