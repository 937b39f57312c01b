/*
 * Maps the history entity for per-account settings to the same column names the live account
 * setting mapping uses, but without its required flags. Each column's nullability here therefore
 * follows EF Core conventions for the property's type.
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
	public class COMSettingAccountHistoryMapping : SharedHistoryMapping<COMSettingAccountHistory, int>, ICommunicationStorageMapping
	{
		public COMSettingAccountHistoryMapping() : base("COMSettingAccount_History")
		{
		}

		protected override void OnConfigure(EntityTypeBuilder<COMSettingAccountHistory> builder)
		{
			// The base configuration runs first, and the column names below are applied after it.
			base.OnConfigure(builder);
			builder.Property(e => e.RuleId).HasColumnName("RuleId");
			builder.Property(e => e.AccountId).HasColumnName("AccountId");
			builder.Property(e => e.Mute).HasColumnName("Mute");
            builder.Property(e => e.TimeframeId).HasColumnName("TimeframeId");
			builder.Property(e => e.ScheduleId).HasColumnName("ScheduleId");
			builder.Property(e => e.ActionId).HasColumnName("ActionId");
			builder.Property(e => e.Type).HasColumnName("Type");
		}
	}
}
