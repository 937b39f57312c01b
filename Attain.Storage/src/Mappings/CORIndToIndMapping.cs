/*
 * Configures the live parent-child link between two individuals using VersionableMapping's
 * parameterless constructor. It maps ChildId, ParentId and LinkTypeId and adds a unique index on
 * the pair.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Storage.Mappings
{
    [StorageExport(typeof(IAttainStorageMapping))]
    public class CORIndToIndMapping
        : VersionableMapping<CORIndToInd>, IAttainStorageMapping
    {
        
        public CORIndToIndMapping() : base()
        {
            
        }

        protected override void OnConfigureVersionable(EntityTypeBuilder<CORIndToInd> builder)
        {
            builder.Property(e => e.ChildId)
                .HasColumnName(nameof(CORIndToInd.ChildId));

            builder.Property(e => e.ParentId)
                .HasColumnName(nameof(CORIndToInd.ParentId));

            builder.Property(e => e.LinkTypeId)
                .HasColumnName(nameof(CORIndToInd.LinkTypeId));

            // The pair is ordered. Child 5 with parent 9 and child 9 with parent 5 are distinct
            // rows, but a second row for child 5 with parent 9 is rejected whatever its
            // LinkTypeId.
            builder.HasIndex(e => new { e.ChildId, e.ParentId }).HasDatabaseName("IX_IndToIndLink").IsUnique();
        }

    }
}
