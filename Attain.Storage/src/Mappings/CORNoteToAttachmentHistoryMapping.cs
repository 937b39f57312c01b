/*
 * Maps CORNoteToAttachmentHistory through LinkHistoryMapping, handing the base the name
 * CORNoteToAttachment_History.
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
    public class CORNoteToAttachmentHistoryMapping
        : LinkHistoryMapping<CORNoteToAttachmentHistory>, IAttainStorageMapping
    {
        
        public CORNoteToAttachmentHistoryMapping() : base("CORNoteToAttachment_History")
        { 
            
        }

        protected override void OnConfigureLinkHistory(EntityTypeBuilder<CORNoteToAttachmentHistory> builder)
        {
            // NoteId and AttachmentId mirror the columns of the live CORNoteToAttachmentMapping.
            // This mapping declares neither its required flags nor its unique index, so nothing
            // here limits how many history rows one note and attachment pair may have.
            builder.Property(e => e.NoteId)
                .HasColumnName(nameof(CORNoteToAttachmentHistory.NoteId));

            builder.Property(e => e.AttachmentId)
                .HasColumnName(nameof(CORNoteToAttachmentHistory.AttachmentId));
        }

    }
}
