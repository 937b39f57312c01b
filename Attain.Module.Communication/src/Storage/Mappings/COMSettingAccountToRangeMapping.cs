/*
 * Maps the ranges attached to an account setting, keyed by Id. FavoriteId, PointId and Level take
 * their nullability from their property types, while AccountSettingId must be set.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Attain.Module.Communication.Storage.Entities;
using Attain.Storage;
using Attain.Storage.Contract;

namespace Attain.Module.Communication.Storage.Mappings
{
	[StorageExport(typeof(ICommunicationStorageMapping))]
	public class COMSettingAccountToRangeMapping : SharedVersionableMapping<COMSettingAccountToRange, int>, ICommunicationStorageMapping
	{
		public COMSettingAccountToRangeMapping() : base("COMSettingAccountToRange", e => e.Id, null)
		{
		}

		protected override void OnConfigure(EntityTypeBuilder<COMSettingAccountToRange> builder)
		{
			base.OnConfigure(builder);
			builder.Property(e => e.FavoriteId).HasColumnName("FavoriteId");
			builder.Property(e => e.PointId).HasColumnName("PointId");
			builder.Property(e => e.Level).HasColumnName("Level");
			// Required to match the required relationship declared in COMSettingAccountMapping; a
			// range whose AccountSettingId matches no account setting is rejected by the foreign
			// key.
			builder.Property(e => e.AccountSettingId).HasColumnName("AccountSettingId").IsRequired();
		}
	}
}
