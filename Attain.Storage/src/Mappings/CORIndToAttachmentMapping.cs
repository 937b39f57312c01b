/*
 * Configures the live link between an individual and an attachment. All three ids are required,
 * and a unique index keeps one row per individual and attachment pair.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.Extensions.DependencyInjection;
using System.ComponentModel.DataAnnotations;

namespace Attain.Storage.Mappings
{
    [StorageExport(typeof(IAttainStorageMapping))]
    public class CORIndToAttachmentMapping
        : VersionableMapping<CORIndToAttachment>, IAttainStorageMapping
    {
        
        /// <summary>
        /// Uses the base's parameterless constructor, unlike CORIndToDepartmentMapping, which
        /// passes a name and an Id selector.
        /// </summary>
        public CORIndToAttachmentMapping() : base()
        {
            
        }

        protected override void OnConfigureVersionable(EntityTypeBuilder<CORIndToAttachment> builder)
        {

            builder.Property(e => e.IndId)
                .HasColumnName(nameof(CORIndToAttachment.IndId))
                .IsRequired();

            builder.Property(e => e.AttachmentId)
                .HasColumnName(nameof(CORIndToAttachment.AttachmentId))
                .IsRequired();

            builder.Property(e => e.LinkTypeId)
                .HasColumnName(nameof(CORIndToAttachment.LinkTypeId))
                .IsRequired();

            // Uniqueness covers IndId and AttachmentId only, not LinkTypeId. For example, if
            // individual 4 is already linked to attachment 7, a second row for 4 and 7 is rejected
            // by the database even if its LinkTypeId differs.
            builder.HasIndex(e => new { e.IndId, e.AttachmentId }).HasDatabaseName("IX_IndToAttLink").IsUnique();

        }

    }
}
