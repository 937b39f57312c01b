using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Attain.Module.Sources.Storage.Entities;
using Attain.Storage.Contract;

namespace Attain.Module.Sources.Storage.Mappings;

/// <summary>
/// Entity configuration for the SOUSourceSummary_History entity.
/// </summary>
/// <remarks>
/// <para>
/// Summary history table. Stores every version of generated summaries.
/// Mutable — SourceStatusAtGen is backfilled by a listener.
/// </para>
/// </remarks>
[StorageExport(typeof(ISourcesStorageMapping))]
public class SOUSourceSummaryHistoryMapping : SharedHistoryMapping<SOUSourceSummaryHistory, int>, ISourcesStorageMapping
{
	#region Constructors

	/// <summary>
	/// Initializes a new instance of the SOUSourceSummaryHistoryMapping class.
	/// </summary>
	public SOUSourceSummaryHistoryMapping()
		: base("SOUSourceSummary_History")
	{
	}

	#endregion

	#region Methods

	protected override void OnConfigure(EntityTypeBuilder<SOUSourceSummaryHistory> builder)
	{
		base.OnConfigure(builder);

		builder.Property(e => e.Id).HasColumnName("Id").IsRequired();
		builder.Property(e => e.SourceId).HasColumnName("SourceId").IsRequired(false);
		builder.Property(e => e.SummaryType).HasColumnName("SummaryType").HasMaxLength(20).IsRequired(false);
		builder.Property(e => e.SummaryText).HasColumnName("SummaryText").IsRequired(false);
		builder.Property(e => e.TokenCount).HasColumnName("TokenCount").IsRequired(false);
		builder.Property(e => e.GeneratedAt).HasColumnName("GeneratedAt").IsRequired(false);
		builder.Property(e => e.GeneratedBy).HasColumnName("GeneratedBy").HasMaxLength(50).IsRequired(false);
		builder.Property(e => e.SourceStatusAtGen).HasColumnName("SourceStatusAtGen").IsRequired(false);
	}

	#endregion
}
