/*
 * Maps CORNoteHistory through HistoryMapping under the name CORNote_History. It gives Title,
 * Description and TypeId columns named after their properties.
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
    public class CORNoteHistoryMapping
        : HistoryMapping<CORNoteHistory>, IAttainStorageMapping
    {
        
        public CORNoteHistoryMapping() : base("CORNote_History")
        { 
            
        }

        protected override void OnConfigureHistory(EntityTypeBuilder<CORNoteHistory> builder)
        {
            // None of these columns is marked required, whereas CORNoteMapping requires Title and
            // Description on the live note.
            builder.Property(e => e.Title)
                .HasColumnName(nameof(CORNoteHistory.Title));

            builder.Property(e => e.Description)
                .HasColumnName(nameof(CORNoteHistory.Description));

            builder.Property(e => e.TypeId)
                .HasColumnName(nameof(CORNoteHistory.TypeId));
        }

    }
}
