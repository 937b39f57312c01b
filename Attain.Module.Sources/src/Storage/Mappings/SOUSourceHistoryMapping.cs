using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Attain.Module.Sources.Storage.Entities;
using Attain.Storage.Contract;

namespace Attain.Module.Sources.Storage.Mappings;

/// <summary>
/// Entity configuration for the SOUSource_History entity.
/// </summary>
/// <remarks>
/// <para>
/// Dataless SOUSource_History table. Presence indicates the source had acceptance
/// at some point. Latest record per source = current state.
/// </para>
/// </remarks>
[StorageExport(typeof(ISourcesStorageMapping))]
public class SOUSourceHistoryMapping : SharedHistoryMapping<SOUSourceHistory, int>, ISourcesStorageMapping
{
	#region Constructors

	/// <summary>
	/// Initializes a new instance of the SOUSourceHistoryMapping class.
	/// </summary>
	public SOUSourceHistoryMapping()
		: base("SOUSource_History")
	{
	}

	#endregion

	#region Methods

	protected override void OnConfigure(EntityTypeBuilder<SOUSourceHistory> builder)
	{
		base.OnConfigure(builder);

		// Map every source column — must mirror SOUSourceMapping exactly
		builder.Property(e => e.Id).HasColumnName("Id").IsRequired();
		builder.Property(e => e.Title).HasColumnName("Title").HasMaxLength(256).IsRequired(false);
		builder.Property(e => e.Description).HasColumnName("Description").HasMaxLength(2000).IsRequired(false);
		builder.Property(e => e.SourceTypeId).HasColumnName("SourceTypeId").IsRequired(false);
		builder.Property(e => e.StatusId).HasColumnName("StatusId").IsRequired(false);
		builder.Property(e => e.AuthorityLevelId).HasColumnName("AuthorityLevelId").IsRequired(false);
		builder.Property(e => e.AcceptedAt).HasColumnName("AcceptedAt").IsRequired(false);
		builder.Property(e => e.AcceptedBy).HasColumnName("AcceptedBy").IsRequired(false);
	}

	#endregion
}
