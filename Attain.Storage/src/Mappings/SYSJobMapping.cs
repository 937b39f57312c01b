/*
 * Maps the live job entity to the SYSJob table, keyed on Id, with the title, schedule and active
 * flag all required.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
public class SYSJobMapping : VersionableMapping<SYSJob>, IAttainStorageMapping
{
    /// <summary>
    /// The job history mapping uses the same three column names but leaves them without IsRequired,
    /// so the two tables can differ in nullability.
    /// </summary>
    public SYSJobMapping() : base(tableName: "SYSJob", keyExpression: e => e.Id)
    {
    }

    protected override void OnConfigureVersionable(EntityTypeBuilder<SYSJob> builder)
    {
        builder.Property(e => e.Title).HasColumnName("Title").IsRequired();
        builder.Property(e => e.Schedule).HasColumnName("Schedule").IsRequired();
        builder.Property(e => e.Active).HasColumnName("Active").IsRequired();
    }
}
