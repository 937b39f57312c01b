/*
 * Maps links between chats, Inds and roles to the GAIChatToInd table, where all three keys are
 * required. A chat reaches its links through Chat.IndLinks, and deleting a chat cascades to remove
 * them. Ind and Role get no back-reference collection.
 */
using System;
using Attain.Module.AI.Core;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Attain.Storage;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;

namespace Attain.Module.AI.Storage.Mappings
{
    [StorageExport(typeof(IAIStorageMapping))]
    public class GAIChatToIndMapping : SharedVersionableMapping<GAIChatToInd, Int32>, IAIStorageMapping
    {
        public GAIChatToIndMapping()
            : base("GAIChatToInd", (x => x.Id))
        {
        }

        protected override void OnConfigure(EntityTypeBuilder<GAIChatToInd> builder)
        {
            base.OnConfigure(builder);

            builder.Property(e => e.ChatId).HasColumnName("ChatId").IsRequired(true);
            builder.Property(e => e.IndId).HasColumnName("IndId").IsRequired(true);
            // RoleId is not part of the unique (ChatId, IndId) index below, so an Ind holds one
            // role per chat. Inserting chat 5 with Ind 9 a second time, even with another role,
            // violates the index.
            builder.Property(e => e.RoleId).HasColumnName("RoleId").IsRequired(true);

            // Relationships
            builder.HasOne(e => e.Chat)
                .WithMany(e => e.IndLinks)
                .HasForeignKey(e => e.ChatId)
                .OnDelete(DeleteBehavior.Cascade);

            // Restrict: an Ind that is still linked to any chat cannot be deleted while the link
            // row remains.
            builder.HasOne(e => e.Ind)
                .WithMany() // No back reference on the Ind entity
                .HasForeignKey(e => e.IndId)
                .OnDelete(DeleteBehavior.Restrict);

            // Restrict likewise blocks deleting a Role that a link row still references.
            builder.HasOne(e => e.Role)
                .WithMany() // No back reference on the Role entity
                .HasForeignKey(e => e.RoleId)
                .OnDelete(DeleteBehavior.Restrict);

            // Indexes
            builder.HasIndex(e => new { e.ChatId, e.IndId })
                    .HasDatabaseName("IX_ChatToIndLink")
                    .IsUnique();
        }

    }
}
