/*
 * Maps EXTLog entities with EF Core: EntityMapping receives the name "EXTLog" and the Id key, and
 * OnConfigure makes the Kind, Message and Time columns non-nullable, with no index or length
 * limit.
 */
using System.Linq.Expressions;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
public class EXTLogMapping() : EntityMapping<EXTLog>(
	"EXTLog",
	e => e.Id), IAttainStorageMapping
{
    protected override void OnConfigure(EntityTypeBuilder<EXTLog> builder)
    {
        builder.Property(e => e.Kind).HasColumnName("Kind").IsRequired();
        builder.Property(e => e.Message).HasColumnName("Message").IsRequired();
        builder.Property(e => e.Time).HasColumnName("Time").IsRequired();
    }
}
