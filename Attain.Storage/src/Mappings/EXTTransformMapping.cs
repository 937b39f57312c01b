/*
 * Maps EXTTransform entities with EF Core, passing the name "EXTTransform" and the Id key to
 * EntityMapping; OnConfigure makes its four columns non-nullable.
 */
using System.Linq.Expressions;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
public class EXTTransformMapping() : EntityMapping<EXTTransform>(
	"EXTTransform",
	e => e.Id), IAttainStorageMapping
{
    protected override void OnConfigure(EntityTypeBuilder<EXTTransform> builder)
    {
        builder.Property(e => e.Category).HasColumnName("Category").IsRequired();
        // FieldNameId is set only as a required column here; this mapping declares no relationship
        // or index for it.
        builder.Property(e => e.FieldNameId).HasColumnName("FieldNameId").IsRequired();
        builder.Property(e => e.FieldValue).HasColumnName("FieldValue").IsRequired();
        builder.Property(e => e.Time).HasColumnName("Time").IsRequired();
    }
}
