/*
 * Configures the SOUSourceSummary table for SOUSourceSummary entities, and the StorageExport
 * attribute exports it as an ISourcesStorageMapping. After the versionable base setup it maps each
 * column with its required flag and length limit. It ties each summary to its Source with cascade
 * delete, so deleting a source also deletes that source's summaries.
 */
using System.Linq.Expressions;

using Attain.Module.Sources.Storage.Entities;
using Attain.Storage.Contract;

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;


namespace Attain.Module.Sources.Storage.Mappings;

[StorageExport(typeof(ISourcesStorageMapping))]
public class SOUSourceSummaryMapping : SharedVersionableMapping<SOUSourceSummary, int>, ISourcesStorageMapping {

	/// <summary>
	/// Gives the versionable base the table name and Id as the key selector.
	/// </summary>
	public SOUSourceSummaryMapping() : base("SOUSourceSummary", e => e.Id, null) { }


	protected override void OnConfigure(EntityTypeBuilder<SOUSourceSummary> builder) {
		// The base configuration runs first, and the column settings below are applied on top of
		// it.
		base.OnConfigure(builder);

		builder
			.Property(e => e.SourceId)
			.HasColumnName("SourceId")
			.IsRequired();

		builder
			.Property(e => e.SummaryType)
			.HasMaxLength(20)
			.HasColumnName("SummaryType")
			.IsRequired();

		// SummaryText has no length limit and no IsRequired call, so it keeps EF Core's default
		// nullability for its CLR type.
		builder
			.Property(e => e.SummaryText)
			.HasColumnName("SummaryText");

		builder
			.Property(e => e.TokenCount)
			.HasColumnName("TokenCount")
			.IsRequired();

		builder
			.Property(e => e.GeneratedAt)
			.HasColumnName("GeneratedAt")
			.IsRequired();

		builder
			.Property(e => e.GeneratedBy)
			.HasMaxLength(50)
			.HasColumnName("GeneratedBy")
			.IsRequired();

		builder
			.Property(e => e.SourceStatusAtGen)
			.HasColumnName("SourceStatusAtGen")
			.IsRequired();
		// Relationships
		builder
			.HasOne(e => e.Source)
			.WithMany(s => s.Summaries)
			.HasForeignKey(e => e.SourceId)
			.OnDelete(DeleteBehavior.Cascade);
		// Indexes
		builder
			.HasIndex(e => new { e.SourceId, e.SummaryType })
			.HasDatabaseName("IX_SOUSourceSummary_SourceId_SummaryType");
		// The SourceId/SummaryType index is not unique, so one source can have several summaries
		// of the same type. GeneratedAt has its own separate index.
		builder
			.HasIndex(e => e.GeneratedAt)
			.HasDatabaseName("IX_SOUSourceSummary_GeneratedAt");
	}
}
