/*
 * Maps ITGAction entities through VersionableMapping with the name "ITGAction" and the Id key, and
 * sets nine columns in OnConfigureVersionable; the ITGActionHistory mapping uses the same column
 * names.
 */
using System.Linq.Expressions;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
public class ITGActionMapping() : VersionableMapping<ITGAction>(
	"ITGAction",
	e => e.Id), IAttainStorageMapping
{
	protected override void OnConfigureVersionable(EntityTypeBuilder<ITGAction> builder)
	{
		builder.Property(e => e.Title).HasColumnName("Title").IsRequired();
                builder.Property(e => e.Field).HasColumnName("Field").IsRequired();
                // Value has no IsRequired, so it stays optional where its type allows null;
                // TargetParent below is the only other optional column, and the rest are required.
                builder.Property(e => e.Value).HasColumnName("Value");
		builder.Property(e => e.Action).HasColumnName("Action").IsRequired();
		builder.Property(e => e.System).HasColumnName("System").IsRequired();
		builder.Property(e => e.Type).HasColumnName("Type").IsRequired();
                builder.Property(e => e.Target).HasColumnName("Target").IsRequired();
                builder.Property(e => e.TargetValue).HasColumnName("TargetValue").IsRequired();
                builder.Property(e => e.TargetParent).HasColumnName("TargetParent");
	}
}
