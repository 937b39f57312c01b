using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Attain.Module.Sources.Storage.Entities;
using Attain.Storage.Contract;

namespace Attain.Module.Sources.Storage.Mappings;

/// <summary>
/// Entity configuration for the SOUArtifactText entity.
/// </summary>
/// <remarks>
/// <para>
/// Full-text content extracted from SOUArtifact binaries. Enables text-based
/// retrieval and analysis via AI. One-to-one relationship with Artifact
/// using FK constraint (Cascade).
/// </para>
/// <para>
/// Unique index enforces one-to-one: at most one text per artifact.
/// </para>
/// </remarks>
[StorageExport(typeof(ISourcesStorageMapping))]
public class SOUArtifactTextMapping : SharedVersionableMapping<SOUArtifactText, int>, ISourcesStorageMapping
{
	#region Constructors

	/// <summary>
	/// Initializes a new instance of the SOUArtifactTextMapping class.
	/// </summary>
	public SOUArtifactTextMapping()
		: base("SOUArtifactText", e => e.Id)
	{
	}

	#endregion

	#region Methods

	protected override void OnConfigure(EntityTypeBuilder<SOUArtifactText> builder)
	{
		base.OnConfigure(builder);

		builder.Property(e => e.ArtifactId).HasColumnName("ArtifactId").IsRequired();
		builder.Property(e => e.ExtractedText).HasColumnName("ExtractedText");
		builder.Property(e => e.ExtractionMethod).HasColumnName("ExtractionMethod").HasMaxLength(50).IsRequired();
		builder.Property(e => e.ExtractedAt).HasColumnName("ExtractedAt").IsRequired();
		builder.Property(e => e.IsComplete).HasColumnName("IsComplete").IsRequired();
		builder.Property(e => e.CharacterCount).HasColumnName("CharacterCount").IsRequired();
		builder.Property(e => e.ExtractorVersion).HasColumnName("ExtractorVersion").HasMaxLength(100);
		builder.Property(e => e.FailureReason).HasColumnName("FailureReason");
		builder.Property(e => e.ProcessingDurationMs).HasColumnName("ProcessingDurationMs");

		// Relationships
		builder.HasOne(e => e.Artifact)
			.WithMany(a => a.ArtifactTexts)
			.HasForeignKey(e => e.ArtifactId)
			.OnDelete(DeleteBehavior.Cascade);

		// Indexes
		builder.HasIndex(e => e.ArtifactId)
			.IsUnique()
			.HasDatabaseName("IX_SOUArtifactText_ArtifactId");

		builder.HasIndex(e => e.IsComplete)
			.HasDatabaseName("IX_SOUArtifactText_IsComplete");
	}

	#endregion
}
