/*
 * Maps the history entity for schedule-to-event links and adds nothing to what the shared link
 * history base configures, so every column comes from that base or from EF Core conventions.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Attain.Module.Communication.Storage.Entities;
using Attain.Storage;
using Attain.Storage.Contract;

namespace Attain.Module.Communication.Storage.Mappings
{
	[StorageExport(typeof(ICommunicationStorageMapping))]
	public class COMScheduleToEventHistoryMapping : SharedLinkHistoryMapping<COMScheduleToEventHistory, int>, ICommunicationStorageMapping
	{
		public COMScheduleToEventHistoryMapping() : base("COMScheduleToEvent_History")
		{
		}

		protected override void OnConfigure(EntityTypeBuilder<COMScheduleToEventHistory> builder)
		{
			base.OnConfigure(builder);
		}
	}
}
