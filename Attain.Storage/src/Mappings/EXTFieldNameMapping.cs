/*
 * Maps EXTFieldName entities with EF Core: the name "EXTFieldName" and the Id key go to
 * EntityMapping, and OnConfigure sets the columns.
 */
using System.Linq.Expressions;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
public class EXTFieldNameMapping() : EntityMapping<EXTFieldName>(
	"EXTFieldName",
	e => e.Id), IAttainStorageMapping
{
    protected override void OnConfigure(EntityTypeBuilder<EXTFieldName> builder)
    {
        builder.Property(e => e.Name).HasColumnName("Name").IsRequired().HasMaxLength(512);
        builder.Property(e => e.Time).HasColumnName("Time").IsRequired();

        // The index is unique on Name, so saving a second row with an existing name fails at the
        // database.
        builder.HasIndex(e => e.Name).IsUnique().HasDatabaseName("IX_FieldName");
    }
}
