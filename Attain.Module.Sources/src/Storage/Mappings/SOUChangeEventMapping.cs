/*
 * Configures how change events are stored. The shared versionable mapping sets the table name and
 * Id key first, then each column gets its name, length and required flag, and four non-unique
 * indexes support lookups by time, entity, processed flag and event type. No foreign key is
 * declared, so EntityType and EntityId are plain columns.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Attain.Module.Sources.Storage.Entities;
using Attain.Storage.Contract;

namespace Attain.Module.Sources.Storage.Mappings;

/// <summary>
/// Entity configuration for the SOUChangeEvent entity.
/// </summary>
/// <remarks>
/// <para>
/// Append-only Change Log stream for AI agent consumption.
/// Timestamps provided by caller. Index on Timestamp for time-window queries.
/// </para>
/// </remarks>
[StorageExport(typeof(ISourcesStorageMapping))]
public class SOUChangeEventMapping : SharedVersionableMapping<SOUChangeEvent, int>, ISourcesStorageMapping
{
	#region Constructors

	/// <summary>
	/// Initializes a new instance of the SOUChangeEventMapping class.
	/// </summary>
	public SOUChangeEventMapping()
		: base("SOUChangeEvent", e => e.Id)
	{
	}

	#endregion

	#region Methods

	protected override void OnConfigure(EntityTypeBuilder<SOUChangeEvent> builder)
	{
		// Runs first so the settings below are layered on top of the shared versionable setup.
		base.OnConfigure(builder);

		builder.Property(e => e.EventType).HasColumnName("EventType").HasMaxLength(50).IsRequired();
		builder.Property(e => e.EntityType).HasColumnName("EntityType").HasMaxLength(50).IsRequired();
		builder.Property(e => e.EntityId).HasColumnName("EntityId").IsRequired();
		builder.Property(e => e.Category).HasColumnName("Category").HasMaxLength(50).IsRequired();
		builder.Property(e => e.ActorId).HasColumnName("ActorId").IsRequired();
		// datetime2 gives a wider date range and finer precision than SQL Server's older datetime
		// type.
		builder.Property(e => e.Timestamp).HasColumnName("Timestamp").HasColumnType("datetime2").IsRequired();
		builder.Property(e => e.Scope).HasColumnName("Scope").HasMaxLength(100);
		// nvarchar(max) removes the length cap, so Details can hold text of any size.
		builder.Property(e => e.Details).HasColumnName("Details").HasColumnType("nvarchar(max)");
		builder.Property(e => e.IsProcessed).HasColumnName("IsProcessed").IsRequired();
		builder.Property(e => e.ProcessedAt).HasColumnName("ProcessedAt").HasColumnType("datetime2");

		// Indexes
		builder.HasIndex(e => e.Timestamp)
			.HasDatabaseName("IX_SOUChangeEvent_Timestamp");

		// Column order matters here: the index serves lookups by EntityType alone or by EntityType
		// with EntityId, but not by EntityId alone.
		builder.HasIndex(e => new { e.EntityType, e.EntityId })
			.HasDatabaseName("IX_SOUChangeEvent_EntityType_EntityId");

		builder.HasIndex(e => e.IsProcessed)
			.HasDatabaseName("IX_SOUChangeEvent_IsProcessed");

		builder.HasIndex(e => e.EventType)
			.HasDatabaseName("IX_SOUChangeEvent_EventType");
	}

	#endregion
}
