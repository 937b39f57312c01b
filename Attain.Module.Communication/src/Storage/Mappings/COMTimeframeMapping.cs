/*
 * Maps COMTimeframe to the COMTimeframe table keyed on Id, adding Title and Cron to the
 * configuration that base.OnConfigure applies; the attribute tags it with the contract the class
 * implements.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Attain.Module.Communication.Storage.Entities;
using Attain.Storage.Contract;

namespace Attain.Module.Communication.Storage.Mappings
{
	[StorageExport(typeof(ICommunicationStorageMapping))]
	public class COMTimeframeMapping : SharedVersionableMapping<COMTimeframe, int>, ICommunicationStorageMapping
	{
		public COMTimeframeMapping() : base("COMTimeframe", e => e.Id, null)
		{
		}

		protected override void OnConfigure(EntityTypeBuilder<COMTimeframe> builder)
		{
			base.OnConfigure(builder);
			// IsRequired makes Title and Cron NOT NULL, as the migration creates them, so saving a
			// timeframe with either left null fails in the database.
			builder.Property(e => e.Title).HasColumnName("Title").IsRequired();
			builder.Property(e => e.Cron).HasColumnName("Cron").IsRequired();
		}
	}
}
