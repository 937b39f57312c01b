/*
 * Maps CORIndToOrgHistory through LinkHistoryMapping under the name CORIndToOrg_History.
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
    public class CORIndToOrgHistoryMapping
        : LinkHistoryMapping<CORIndToOrgHistory>, IAttainStorageMapping
    {
        public CORIndToOrgHistoryMapping() : base("CORIndToOrg_History")
        { 
            
        }

        protected override void OnConfigureLinkHistory(EntityTypeBuilder<CORIndToOrgHistory> builder)
        {
            // Only IndId gets an explicit column name in this override; any other column is left
            // to the base mapping and conventions.
            builder.Property(e => e.IndId)
                .HasColumnName(nameof(CORIndToOrgHistory.IndId));
        }

    }
}
