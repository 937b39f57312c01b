using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Attain.Module.Sources.Storage.Entities;
using Attain.Storage.Contract;

namespace Attain.Module.Sources.Storage.Mappings;

/// <summary>
/// Entity configuration for the SOUIndexState entity.
/// </summary>
/// <remarks>
/// <para>
/// 1:1 pipeline completion flag table. PK is SourceId (1:1 identity).
/// One-to-one relationship with Source using FK constraint.
/// </para>
/// </remarks>
[StorageExport(typeof(ISourcesStorageMapping))]
public class SOUIndexStateMapping : SharedVersionableMapping<SOUIndexState, int>, ISourcesStorageMapping
{
	#region Constructors

	/// <summary>
	/// Initializes a new instance of the SOUIndexStateMapping class.
	/// </summary>
	public SOUIndexStateMapping()
		: base("SOUIndexState", e => e.SourceId)
	{
	}

	#endregion

	#region Methods

	protected override void OnConfigure(EntityTypeBuilder<SOUIndexState> builder)
	{
		base.OnConfigure(builder);

		// Primary key — SourceId is the PK (1:1 identity)
		builder.HasKey(e => e.SourceId);

		builder.Property(e => e.SourceId).HasColumnName("SourceId").IsRequired();
		builder.Property(e => e.Chunked).HasColumnName("Chunked").IsRequired();
		builder.Property(e => e.Embedded).HasColumnName("Embedded").IsRequired();
		builder.Property(e => e.Indexed).HasColumnName("Indexed").IsRequired();
		builder.Property(e => e.LastCheckedAt).HasColumnName("LastCheckedAt");

		// Relationships
		builder.HasOne(e => e.Source)
			.WithOne(s => s.IndexState)
			.HasForeignKey<SOUIndexState>(e => e.SourceId)
			.OnDelete(DeleteBehavior.Cascade);
	}

	#endregion
}
