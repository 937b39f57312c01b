/*
 * Configures the live individual-to-organisation link, passing the name CORIndToOrg and a selector
 * for Id. It maps IndId and OrgId and makes their pair unique.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Storage.Mappings
{
    [StorageExport(typeof(IAttainStorageMapping))]
    public class CORIndToOrgMapping
        : VersionableMapping<CORIndToOrg>, IAttainStorageMapping
    {
        
        public CORIndToOrgMapping() : base("CORIndToOrg", e => e.Id)
        {
            
        }

        protected override void OnConfigureVersionable(EntityTypeBuilder<CORIndToOrg> builder)
        {
            builder.Property(e => e.IndId)
                .HasColumnName(nameof(CORIndToOrg.IndId));

            builder.Property(e => e.OrgId)
                .HasColumnName(nameof(CORIndToOrg.OrgId));

            // Neither id is marked required, but the unique index still allows only one row per
            // IndId and OrgId pair, such as a single row for individual 4 with organisation 2.
            builder.HasIndex(e => new { e.IndId, e.OrgId }).HasDatabaseName("IX_IndToOrgLink").IsUnique();
        }

    }
}
