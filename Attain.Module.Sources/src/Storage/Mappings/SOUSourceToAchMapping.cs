/*
 * Maps SOUSourceToAch rows, which join a source to a CORAch record, to the SOUSourceToAch table,
 * and exports the mapping as an ISourcesStorageMapping. SourceId, AchId and LinkType are required.
 * Both foreign keys cascade on delete, so removing either the source or the CORAch record also
 * removes its links.
 */
using System.Linq.Expressions;

using Attain.Module.Sources.Storage.Entities;
using Attain.Storage.Contract;
using Attain.Storage.Entities;

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;


namespace Attain.Module.Sources.Storage.Mappings;

[StorageExport(typeof(ISourcesStorageMapping))]
public class SOUSourceToAchMapping : SharedVersionableMapping<SOUSourceToAch, int>, ISourcesStorageMapping {

	public SOUSourceToAchMapping() : base("SOUSourceToAch", e => e.Id, null) { }


	protected override void OnConfigure(EntityTypeBuilder<SOUSourceToAch> builder) {
		base.OnConfigure(builder);

		builder
			.Property(e => e.SourceId)
			.HasColumnName("SourceId")
			.IsRequired();

		builder
			.Property(e => e.AchId)
			.HasColumnName("AchId")
			.IsRequired();

		builder
			.Property(e => e.LinkType)
			.HasMaxLength(50)
			.HasColumnName("LinkType")
			.IsRequired();

		builder
			.Property(e => e.Notes)
			.HasMaxLength(500)
			.HasColumnName("Notes");
		// Relationships
		builder
			.HasOne(e => e.Source)
			.WithMany()
			.HasForeignKey(e => e.SourceId)
			.OnDelete(DeleteBehavior.Cascade);

		// WithMany() has no collection argument, so CORAch has no navigation back to these links.
		builder
			.HasOne<CORAch>(e => e.Ach)
			.WithMany()
			.HasForeignKey(e => e.AchId)
			.OnDelete(DeleteBehavior.Cascade);
		// Indexes
		builder
			.HasIndex(e => e.SourceId)
			.HasDatabaseName("IX_SOUSourceToAch_SourceId");
		builder
			.HasIndex(e => e.AchId)
			.HasDatabaseName("IX_SOUSourceToAch_AchId");
		// The unique composite index allows at most one link per source and CORAch pair. Inserting
		// a second row with the same SourceId and AchId is rejected by the database.
		builder
			.HasIndex(e => new { e.SourceId, e.AchId })
			.HasDatabaseName("IX_SOUSourceToAch_SourceId_AchId")
			.IsUnique();
	}
}
