/*
 * Configures the live object entity through the versionable hook: Guid and Type are required
 * columns, Data may be null, and a unique index on Guid lets each Guid belong to one row only.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings
{
    [StorageExport(typeof(IAttainStorageMapping))]
    public class CORObjectMapping : VersionableMapping<CORObject>, IAttainStorageMapping
    {
        public CORObjectMapping()
        {
        }

        protected override void OnConfigureVersionable(EntityTypeBuilder<CORObject> builder)
        {

            builder.Property(e => e.Guid)
                .HasColumnName("Guid")
                .IsRequired();

            builder.Property(e => e.Type)
                .HasColumnName("Type")
                .IsRequired();

            builder.Property(e => e.Data)
                .HasColumnName("Data");

            // A second insert that reuses a stored Guid is rejected by the database through
            // IX_Guid.
            builder.HasIndex(e => e.Guid)
                .HasDatabaseName("IX_Guid")
                .IsUnique();
        }
    }
}
