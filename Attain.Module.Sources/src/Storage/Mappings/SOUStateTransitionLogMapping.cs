/*
 * Maps SOUStateTransitionLog entries, each recording one status change of a source, to the
 * SOUStateTransitionLog table, and exports the mapping as an ISourcesStorageMapping. The source,
 * previous and new status, transition type, actor and time are required, while Reason and the
 * validation JSON are optional. Each entry belongs to a Source through its StateTransitionLogs
 * collection and is deleted when that source is deleted.
 */
using System.Linq.Expressions;

using Attain.Module.Sources.Storage.Entities;
using Attain.Storage.Contract;
using Attain.Storage.Entities;

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;


namespace Attain.Module.Sources.Storage.Mappings;

[StorageExport(typeof(ISourcesStorageMapping))]
public class SOUStateTransitionLogMapping : SharedVersionableMapping<SOUStateTransitionLog, int>, ISourcesStorageMapping {

	public SOUStateTransitionLogMapping() : base("SOUStateTransitionLog", e => e.Id, null) { }


	protected override void OnConfigure(EntityTypeBuilder<SOUStateTransitionLog> builder) {
		base.OnConfigure(builder);

		builder
			.Property(e => e.SourceId)
			.HasColumnName("SourceId")
			.IsRequired();

		builder
			.Property(e => e.PreviousStatusId)
			.HasColumnName("PreviousStatusId")
			.IsRequired();

		builder
			.Property(e => e.NewStatusId)
			.HasColumnName("NewStatusId")
			.IsRequired();

		builder
			.Property(e => e.TransitionType)
			.HasMaxLength(50)
			.HasColumnName("TransitionType")
			.IsRequired();

		builder
			.Property(e => e.ActorId)
			.HasColumnName("ActorId")
			.IsRequired();

		// The datetime2 type gives a wider date range and finer precision than the SQL Server
		// datetime type.
		builder
			.Property(e => e.TransitionedAt)
			.HasColumnName("TransitionedAt")
			.HasColumnType("datetime2")
			.IsRequired();

		builder
			.Property(e => e.Reason)
			.HasMaxLength(500)
			.HasColumnName("Reason");

		// nvarchar(max) removes the length limit, so validation results of any size can be stored.
		builder
			.Property(e => e.ValidationResultJson)
			.HasColumnType("nvarchar(max)")
			.HasColumnName("ValidationResultJson");
		// Relationships
		builder
			.HasOne(e => e.Source)
			.WithMany(s => s.StateTransitionLogs)
			.HasForeignKey(e => e.SourceId)
			.OnDelete(DeleteBehavior.Cascade);
		// Indexes
		builder
			.HasIndex(e => e.SourceId)
			.HasDatabaseName("IX_SOUStateTransitionLog_SourceId");
		// The SourceId and TransitionedAt indexes are both non-unique and separate, so queries can
		// look up entries per source or by time.
		builder
			.HasIndex(e => e.TransitionedAt)
			.HasDatabaseName("IX_SOUStateTransitionLog_TransitionedAt");
	}
}
