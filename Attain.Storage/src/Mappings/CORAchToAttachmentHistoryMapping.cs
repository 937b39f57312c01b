/*
 * Maps the CORAchToAttachmentHistory entity to the CORAchToAttachment_History table through
 * LinkHistoryMapping, naming its AchId and AttachmentId columns.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
public class CORAchToAttachmentHistoryMapping : LinkHistoryMapping<CORAchToAttachmentHistory>, IAttainStorageMapping
{
   public CORAchToAttachmentHistoryMapping() : base("CORAchToAttachment_History")
   {
   }

   /// <summary>
   /// Nothing is required and no unique index exists, so the same AchId and AttachmentId pair may
   /// appear in several rows.
   /// </summary>
   protected override void OnConfigureLinkHistory(EntityTypeBuilder<CORAchToAttachmentHistory> builder)
   {
      builder.Property(e => e.AchId).HasColumnName("AchId");
      builder.Property(e => e.AttachmentId).HasColumnName("AttachmentId");
   }
}
