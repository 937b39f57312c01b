/*
 * Maps the history entity for per-site settings. It mirrors the organization history columns minus
 * any organization or account id, and marks none of them required.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Attain.Module.Communication.Storage.Entities;
using Attain.Storage;
using Attain.Storage.Contract;

namespace Attain.Module.Communication.Storage.Mappings
{
	[StorageExport(typeof(ICommunicationStorageMapping))]
	public class COMSettingSiteHistoryMapping : SharedHistoryMapping<COMSettingSiteHistory, int>, ICommunicationStorageMapping
	{
		public COMSettingSiteHistoryMapping() : base("COMSettingSite_History")
		{
		}

		protected override void OnConfigure(EntityTypeBuilder<COMSettingSiteHistory> builder)
		{
			// Subclass column settings follow the base call, so for a property both configure, EF
			// Core keeps the call below.
			base.OnConfigure(builder);
			builder.Property(e => e.RuleId).HasColumnName("RuleId");
			builder.Property(e => e.Mute).HasColumnName("Mute");
			builder.Property(e => e.TimeframeId).HasColumnName("TimeframeId");
			builder.Property(e => e.ScheduleId).HasColumnName("ScheduleId");
			builder.Property(e => e.ActionId).HasColumnName("ActionId");
			builder.Property(e => e.Customizable).HasColumnName("Customizable");
			builder.Property(e => e.Type).HasColumnName("Type");
		}
	}
}
