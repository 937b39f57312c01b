/*
 * Maps REFEventTypeHistory through HistoryMapping under the name "REFEventType_History", setting
 * the Title, Active and InternalRef columns in OnConfigureHistory.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
public class REFEventTypeHistoryMapping() : HistoryMapping<REFEventTypeHistory>("REFEventType_History"), IAttainStorageMapping
{
	protected override void OnConfigureHistory(EntityTypeBuilder<REFEventTypeHistory> builder)
	{
		// These columns carry no required flag, length limit or unique index, unlike those in the
		// REFEventType mapping.
		builder.Property(e => e.Title).HasColumnName("Title");
		builder.Property(e => e.Active).HasColumnName("Active");
		builder.Property(e => e.InternalRef).HasColumnName("InternalRef");
	}
}
