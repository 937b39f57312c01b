/*
 * Maps the action-to-attachment link to the "ITGActToAtt" table with Id as key. A unique index
 * over the id pair stores each action and attachment pair at most once. Both foreign keys use
 * restrict on delete.
 */
using System.Linq.Expressions;
using Attain.Module.Hub.Storage.Entities;
using Attain.Storage.Contract;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Module.Hub.Storage.Mappings
{
    [StorageExport(typeof(IHubStorageMapping))]
    public class ITGActToAttMapping : StorageEntityMapping<ITGActToAtt>, IHubStorageMapping
    {
        public ITGActToAttMapping()
            : base("ITGActToAtt", e => e.Id)
        {
        }

        protected override void OnConfigure(EntityTypeBuilder<ITGActToAtt> builder)
        {
            // Inserting a second row with the same ActionId and AttachmentId fails on this index.
            builder.HasIndex(e => new { e.ActionId, e.AttachmentId })
                   .IsUnique()
                   .HasDatabaseName("IX_ActToAttLink");

            // WithMany() has no navigation on the other side. With Restrict, deleting an action or
            // an attachment that is still linked is refused instead of also removing its link
            // rows.
            builder.HasOne(e => e.Action).WithMany()
                   .HasForeignKey(e => e.ActionId)
                   .OnDelete(DeleteBehavior.Restrict);

            builder.HasOne(e => e.Attachment).WithMany()
                   .HasForeignKey(e => e.AttachmentId)
                   .OnDelete(DeleteBehavior.Restrict);
        }
    }
}
