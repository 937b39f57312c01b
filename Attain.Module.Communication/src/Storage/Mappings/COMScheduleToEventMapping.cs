/*
 * Maps links between schedules and events, keyed by Id, with a Handled column and a unique index
 * over the two ids.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Attain.Module.Communication.Storage.Entities;
using Attain.Storage;
using Attain.Storage.Contract;

namespace Attain.Module.Communication.Storage.Mappings
{
	[StorageExport(typeof(ICommunicationStorageMapping))]
	public class COMScheduleToEventMapping : SharedVersionableMapping<COMScheduleToEvent, int>, ICommunicationStorageMapping
	{
		public COMScheduleToEventMapping() : base("COMScheduleToEvent", e => e.Id, null)
		{
		}

		protected override void OnConfigure(EntityTypeBuilder<COMScheduleToEvent> builder)
		{
			base.OnConfigure(builder);
			builder.Property(e => e.ScheduleId);
			builder.Property(e => e.EventId);
			builder.Property(e => e.Handled).HasColumnName("Handled");
			// Only one row may exist for each ScheduleId and EventId pair; a second link for
			// schedule 3 and event 7 is rejected by the database on save.
			builder
				.HasIndex(e => new { e.ScheduleId, e.EventId })
				.HasDatabaseName("IX_SchToEvtLink")
				.IsUnique();
		}
	}
}
