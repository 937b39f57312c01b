using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Attain.Module.Sources.Storage.Entities;
using Attain.Storage.Contract;

namespace Attain.Module.Sources.Storage.Mappings;

/// <summary>
/// Entity configuration for the SOUSource entity.
/// </summary>
/// <remarks>
/// <para>
/// Manages knowledgebase source entries with type classification, status tracking,
/// authority scoring through foreign key relationships to referenced entities.
/// The configuration exposes required identity and descriptive fields while enforcing
/// relationship metadata mappings, referential integrity rules, and index definitions optimized
/// for title and acceptance timeline query patterns.
/// </para>
/// <para>
/// Uses the shared Versionable storage model (`EntityVersionableBase`) with `ValidFrom`, `ValidUntil`, and `Version`
/// columns and indexes, plus lifecycle soft-delete via `StatusId` (`DEL`) instead of the retired `IsDeleted` boolean column.
/// </para>
/// </remarks>
[StorageExport(typeof(ISourcesStorageMapping))]
public class SOUSourceMapping : SharedVersionableMapping<SOUSource, int>, ISourcesStorageMapping
{
	#region Constructors

	/// <summary>
	/// Initializes a new instance of the SOUSourceMapping class.
	/// </summary>
	public SOUSourceMapping()
		: base("SOUSource", e => e.Id)
	{
	}

	#endregion

	#region Methods

	protected override void OnConfigure(EntityTypeBuilder<SOUSource> builder)
	{
		base.OnConfigure(builder);

		builder.Property(e => e.Title).HasColumnName("Title").HasMaxLength(256).IsRequired();
		builder.Property(e => e.Description).HasColumnName("Description").HasMaxLength(2000);
		builder.Property(e => e.SourceTypeId).HasColumnName("SourceTypeId").IsRequired();
		builder.Property(e => e.StatusId).HasColumnName("StatusId").IsRequired();
		builder.Property(e => e.AuthorityLevelId).HasColumnName("AuthorityLevelId").IsRequired();
		builder.Property(e => e.AcceptedAt).HasColumnName("AcceptedAt");
		builder.Property(e => e.AcceptedBy).HasColumnName("AcceptedBy");

		// Relationships
		builder.HasOne(e => e.SourceType)
			.WithMany()
			.HasForeignKey(e => e.SourceTypeId)
			.OnDelete(DeleteBehavior.Restrict);

		builder.HasOne(e => e.Status)
			.WithMany()
			.HasForeignKey(e => e.StatusId)
			.OnDelete(DeleteBehavior.Restrict);

		builder.HasOne(e => e.AuthorityLevel)
			.WithMany()
			.HasForeignKey(e => e.AuthorityLevelId)
			.OnDelete(DeleteBehavior.Restrict);

		// Indexes
		builder.HasIndex(e => e.SourceTypeId)
			.HasDatabaseName("IX_SOUSource_SourceTypeId");

		builder.HasIndex(e => e.StatusId)
			.HasDatabaseName("IX_SOUSource_StatusId");

		builder.HasIndex(e => e.AuthorityLevelId)
			.HasDatabaseName("IX_SOUSource_AuthorityLevelId");

		builder.HasIndex(e => e.AcceptedAt)
			.HasDatabaseName("IX_SOUSource_AcceptedAt");

		builder.HasIndex(e => e.Title)
			.HasDatabaseName("IX_SOUSource_Title");
	}

	#endregion
}
