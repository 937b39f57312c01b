/*
 * Maps per-organization notification settings keyed by Id. Every column except TimeframeId and
 * ScheduleId is marked required, and unlike the account mapping, no child collection is
 * configured.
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
	public class COMSettingOrganizationMapping : SharedVersionableMapping<COMSettingOrganization, int>, ICommunicationStorageMapping
	{
		public COMSettingOrganizationMapping() : base("COMSettingOrganization", e => e.Id, null)
		{
		}

		protected override void OnConfigure(EntityTypeBuilder<COMSettingOrganization> builder)
		{
			base.OnConfigure(builder);
			builder.Property(e => e.RuleId).HasColumnName("RuleId").IsRequired();
			builder.Property(e => e.OrgId).HasColumnName("OrgId").IsRequired();
			builder.Property(e => e.Mute).HasColumnName("Mute").IsRequired();
			// There is no IsRequired call here, unlike the account mapping's explicit
			// IsRequired(false), so whether this column accepts null follows the property's CLR
			// type.
			builder.Property(e => e.TimeframeId).HasColumnName("TimeframeId");
			builder.Property(e => e.ScheduleId).HasColumnName("ScheduleId");
			builder.Property(e => e.ActionId).HasColumnName("ActionId").IsRequired();
			builder.Property(e => e.Customizable).HasColumnName("Customizable").IsRequired();
			builder.Property(e => e.Type).HasColumnName("Type").IsRequired();
		}
	}
}
