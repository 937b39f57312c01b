/*
 * Maps ITGActionHistory through HistoryMapping under the name "ITGAction_History"; it names the
 * same nine columns as the ITGAction mapping.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
public class ITGActionHistoryMapping() : HistoryMapping<ITGActionHistory>("ITGAction_History"), IAttainStorageMapping
{
	protected override void OnConfigureHistory(EntityTypeBuilder<ITGActionHistory> builder)
	{
		// None of these columns is marked required, unlike ITGAction, where all but Value and
		// TargetParent are, so nullability follows each property's type and EF Core conventions.
		builder.Property(e => e.Title).HasColumnName("Title");
                builder.Property(e => e.Field).HasColumnName("Field");
                builder.Property(e => e.Value).HasColumnName("Value");
		builder.Property(e => e.Action).HasColumnName("Action");
		builder.Property(e => e.System).HasColumnName("System");
		builder.Property(e => e.Type).HasColumnName("Type");
                builder.Property(e => e.Target).HasColumnName("Target");
                builder.Property(e => e.TargetValue).HasColumnName("TargetValue");
                builder.Property(e => e.TargetParent).HasColumnName("TargetParent");
	}
}
