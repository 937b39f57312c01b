/*
 * Maps COMTimeframeHistory to the COMTimeframe_History table that the migration creates, adding
 * the Title and Cron columns on top of the configuration SharedHistoryMapping applies in
 * base.OnConfigure; the attribute tags it with the same contract the class implements.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Attain.Module.Communication.Storage.Entities;
using Attain.Storage.Contract;

namespace Attain.Module.Communication.Storage.Mappings
{
	[StorageExport(typeof(ICommunicationStorageMapping))]
	public class COMTimeframeHistoryMapping : SharedHistoryMapping<COMTimeframeHistory, int>, ICommunicationStorageMapping
	{
		public COMTimeframeHistoryMapping() : base("COMTimeframe_History")
		{
		}

		protected override void OnConfigure(EntityTypeBuilder<COMTimeframeHistory> builder)
		{
			base.OnConfigure(builder);
			builder.Property(e => e.Title).HasColumnName("Title");
			builder.Property(e => e.Cron).HasColumnName("Cron");
		}
	}
}
