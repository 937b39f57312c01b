/*
 * Configures the live CORNote entity using VersionableMapping's parameterless constructor. Title
 * and Description are required, and TypeId is optional. A note is the principal of two link
 * collections, AchToNote and IndicatorToNote, whose rows point back through Note with NoteId as
 * the foreign key.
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
    public class CORNoteMapping
        : VersionableMapping<CORNote>, IAttainStorageMapping
    {
        
        public CORNoteMapping() : base()
        {
            
        }

        protected override void OnConfigureVersionable(EntityTypeBuilder<CORNote> builder)
        {
            builder.Property(e => e.Title)
                .HasColumnName(nameof(CORNote.Title))
                .IsRequired();

            builder.Property(e => e.Description)
                .HasColumnName(nameof(CORNote.Description))
                .IsRequired();

            builder.Property(e => e.TypeId)
                .HasColumnName(nameof(CORNote.TypeId));

            // IsRequired on each relationship means a link row must carry the NoteId of an
            // existing note. Such a row can't exist unattached; the same applies to
            // IndicatorToNote below.
            builder.HasMany(e => e.AchToNote)
                .WithOne(x => x.Note)
                .HasForeignKey(x => x.NoteId)
                .IsRequired();

            builder.HasMany(e => e.IndicatorToNote)
                .WithOne(x => x.Note)
                .HasForeignKey(x => x.NoteId)
                .IsRequired();
        }

    }
}
