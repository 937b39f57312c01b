/*
 * Maps CORDepartmentHistory onto CORDepartment_History via HistoryMapping. It carries the Export
 * attribute rather than the StorageExport attribute that the other mappings here use.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Storage.Mappings;

[Export(typeof(IAttainStorageMapping))]
public class CORDepartmentHistoryMapping
    : HistoryMapping<CORDepartmentHistory>, IAttainStorageMapping
{
    public CORDepartmentHistoryMapping() : base("CORDepartment_History") { }

    protected override void OnConfigureHistory(EntityTypeBuilder<CORDepartmentHistory> builder)
    {
        // Title and Active are not marked required here, unlike in the live department table.
        builder.Property(e => e.Title)
               .HasColumnName("Title");

        builder.Property(e => e.Active)
               .HasColumnName("Active");
    }
}
