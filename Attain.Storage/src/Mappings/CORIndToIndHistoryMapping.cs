/*
 * Maps CORIndToIndHistory through LinkHistoryMapping under the name CORIndToInd_History. It gives
 * ChildId, ParentId and LinkTypeId columns named after their properties.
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
    public class CORIndToIndHistoryMapping
        : LinkHistoryMapping<CORIndToIndHistory>, IAttainStorageMapping
    {
        
        public CORIndToIndHistoryMapping() : base("CORIndToInd_History")
        { 
            
        }

        protected override void OnConfigureLinkHistory(EntityTypeBuilder<CORIndToIndHistory> builder)
        {
            // These are the same columns as in CORIndToIndMapping, but this mapping declares no
            // unique index on ChildId and ParentId and marks nothing required.
            builder.Property(e => e.ChildId)
                .HasColumnName(nameof(CORIndToIndHistory.ChildId));

            builder.Property(e => e.ParentId)
                .HasColumnName(nameof(CORIndToIndHistory.ParentId));

            builder.Property(e => e.LinkTypeId)
                .HasColumnName(nameof(CORIndToIndHistory.LinkTypeId));
        }

    }
}
