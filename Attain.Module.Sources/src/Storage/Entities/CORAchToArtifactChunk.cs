/*
 * Links one CORAch record to one SOUArtifactChunk row through the AchId and ArtifactChunkId
 * foreign keys. It also stores SourceId, ArtifactId, an optional reason and match score, a link
 * type, a confirmed flag and a generator tag. OnCreateLinkHistory copies these values into a
 * CORAchToArtifactChunkHistory snapshot.
 */
using System.ComponentModel.DataAnnotations.Schema;

using Attain.Storage.Contract;
using Attain.Storage.Entities;


namespace Attain.Module.Sources.Storage.Entities;

public class CORAchToArtifactChunk : SharedLinkWithHistory<CORAchToArtifactChunkHistory, int> {
	/// <summary>
	/// FK to CORACH.Id
	/// </summary>
	[ForeignKey(nameof(Ach))]
	public int AchId { get; set; }
	/// <summary>
	/// Navigation property to CORACH entity
	/// </summary>
	public virtual CORAch Ach { get; set; }

	/// <summary>
	/// FK to SOUArtifactChunk.Id
	/// </summary>
	[ForeignKey(nameof(ArtifactChunk))]
	public int ArtifactChunkId { get; set; }
	/// <summary>
	/// Navigation property to SOUArtifactChunk entity
	/// </summary>
	public virtual SOUArtifactChunk ArtifactChunk { get; set; }

	public int SourceId { get; set; }

	public int ArtifactId { get; set; }

	public string? Reason { get; set; }

	public double? MatchScore { get; set; }

	/// <summary>
	/// Defaults to "Auto", so a link created in code without an explicit type gets that value.
	/// </summary>
	public string LinkType { get; set; } = "Auto";

	public bool Confirmed { get; set; }

	public string GeneratedBy { get; set; }

	/// <summary>
	/// Copies every scalar field but no navigation property; a field added to the class but not
	/// copied here would stay null in the history row.
	/// </summary>
	protected override void OnCreateLinkHistory(CORAchToArtifactChunkHistory history) {
		history.AchId = AchId;
		history.ArtifactChunkId = ArtifactChunkId;
		history.SourceId = SourceId;
		history.ArtifactId = ArtifactId;
		history.Reason = Reason;
		history.MatchScore = MatchScore;
		history.LinkType = LinkType;
		history.Confirmed = Confirmed;
		history.GeneratedBy = GeneratedBy;
	}
}
