/*
 * Configures the live note-to-attachment link using VersionableMapping's parameterless
 * constructor. It requires both ids and makes their pair unique.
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
    public class CORNoteToAttachmentMapping
        : VersionableMapping<CORNoteToAttachment>, IAttainStorageMapping
    {
        
        public CORNoteToAttachmentMapping() : base()
        {
            
        }

        protected override void OnConfigureVersionable(EntityTypeBuilder<CORNoteToAttachment> builder)
        {

            builder.Property(e => e.NoteId)
                .HasColumnName(nameof(CORNoteToAttachment.NoteId))
                .IsRequired();

            builder.Property(e => e.AttachmentId)
                .HasColumnName(nameof(CORNoteToAttachment.AttachmentId))
                .IsRequired();

            // Unlike the individual-to-attachment link, this link has no LinkTypeId, so the pair
            // alone identifies it. For example, linking attachment 12 to note 3 twice is rejected
            // at the second insert.
            builder.HasIndex(e => new { e.NoteId, e.AttachmentId }).HasDatabaseName("IX_NoteToAttachmentLink").IsUnique();

        }

    }
}
