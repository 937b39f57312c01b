/*
 * Maps the history entity for schedules, adding Title and Cron columns; unlike the live schedule
 * mapping, neither column is marked required here.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Attain.Module.Communication.Storage.Entities;
using Attain.Storage;
using Attain.Storage.Contract;

namespace Attain.Module.Communication.Storage.Mappings
{
	[StorageExport(typeof(ICommunicationStorageMapping))]
	public class COMScheduleHistoryMapping : SharedHistoryMapping<COMScheduleHistory, int>, ICommunicationStorageMapping
	{
		public COMScheduleHistoryMapping() : base("COMSchedule_History")
		{
		}

		protected override void OnConfigure(EntityTypeBuilder<COMScheduleHistory> builder)
		{
			// Runs first so the column settings below apply after the base's; in EF Core, a later
			// call on the same property wins.
			base.OnConfigure(builder);
			builder.Property(e => e.Title).HasColumnName("Title");
			builder.Property(e => e.Cron).HasColumnName("Cron");
		}
	}
}
