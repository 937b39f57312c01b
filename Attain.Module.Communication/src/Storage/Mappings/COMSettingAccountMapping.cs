/*
 * Maps per-account notification settings keyed by Id. Most columns are required, TimeframeId and
 * ScheduleId are optional, and each setting owns a collection of range rows joined by
 * AccountSettingId.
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
	public class COMSettingAccountMapping: SharedVersionableMapping<COMSettingAccount, int>, ICommunicationStorageMapping
	{
		public COMSettingAccountMapping() : base("COMSettingAccount", e => e.Id, null)
		{
		}

		protected override void OnConfigure(EntityTypeBuilder<COMSettingAccount> builder)
		{
			base.OnConfigure(builder);
			builder.Property(e => e.RuleId).HasColumnName("RuleId").IsRequired();
			builder.Property(e => e.AccountId).HasColumnName("AccountId").IsRequired();
			builder.Property(e => e.Mute).HasColumnName("Mute").IsRequired();
			// IsRequired(false) makes the column nullable, so a setting may carry no timeframe or
			// schedule.
			builder.Property(e => e.TimeframeId).HasColumnName("TimeframeId").IsRequired(false);
			builder.Property(e => e.ScheduleId).HasColumnName("ScheduleId").IsRequired(false);
			builder.Property(e => e.ActionId).HasColumnName("ActionId").IsRequired();
			builder.Property(e => e.Type).HasColumnName("Type").IsRequired();
			// This is a required one-to-many link: every range row must point to an existing
			// account setting. By EF Core convention, deleting a setting cascades to its ranges.
			builder.HasMany(e => e.AccountToRange).WithOne(x => x.AccountSetting).HasForeignKey(x => x.AccountSettingId).IsRequired();
		}
	}
}
