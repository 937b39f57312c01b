/*
 * Configures the live CORDepartment table on top of VersionableMapping. It is marked with Export
 * instead of StorageExport.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Storage.Mappings;

[Export(typeof(IAttainStorageMapping))]
public class CORDepartmentMapping
    : VersionableMapping<CORDepartment>, IAttainStorageMapping
{
    public CORDepartmentMapping() { }

    protected override void OnConfigureVersionable(EntityTypeBuilder<CORDepartment> builder)
    {
        // Both columns are NOT NULL, so a department row needs a Title and an Active value, and no
        // index is declared for either.
        builder.Property(e => e.Title)
               .HasColumnName("Title")
               .IsRequired();

        builder.Property(e => e.Active)
               .HasColumnName("Active")
               .IsRequired();
    }
}
