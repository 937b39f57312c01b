/*
 * Maps the CORIndHistory entity for Entity Framework Core. The constructor hands the base
 * HistoryMapping the name CORInd_History, and the override maps the six name fields to columns
 * named after their properties. The class is marked for export under IAttainStorageMapping.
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
    public class CORIndHistoryMapping
        : HistoryMapping<CORIndHistory>, IAttainStorageMapping
    {
        
        public CORIndHistoryMapping() : base("CORInd_History")
        { 
            
        }

        protected override void OnConfigureHistory(EntityTypeBuilder<CORIndHistory> builder)
        {
            // Each column name comes from nameof, so renaming a property on the entity also
            // renames its column and needs a matching schema change. Unlike CORIndMapping, nothing
            // in this override is marked required.
            builder.Property(e => e.FirstName)
                .HasColumnName(nameof(CORIndHistory.FirstName));

            builder.Property(e => e.MiddleName)
                .HasColumnName(nameof(CORIndHistory.MiddleName));

            builder.Property(e => e.LastName)
                .HasColumnName(nameof(CORIndHistory.LastName));

            builder.Property(e => e.PreferredName)
                .HasColumnName(nameof(CORIndHistory.PreferredName));

            builder.Property(e => e.Prefix)
                .HasColumnName(nameof(CORIndHistory.Prefix));

            builder.Property(e => e.Suffix)
                .HasColumnName(nameof(CORIndHistory.Suffix));
        }

    }
}
