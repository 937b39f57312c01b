/*
 * History snapshot for CORAchToArtifactSentence. Every column is nullable, including those that
 * are non-nullable on the live link such as AchId and Confirmed.
 */
using Attain.Storage.Contract;


namespace Attain.Module.Sources.Storage.Entities;

public class CORAchToArtifactSentenceHistory : SharedLinkHistory<int> {
	public int? AchId { get; set; }

	public int? ArtifactSentenceId { get; set; }

	public int? SourceId { get; set; }

	public int? ArtifactId { get; set; }

	public string? Reason { get; set; }

	public double? MatchScore { get; set; }

	public string? LinkType { get; set; }

	public bool? Confirmed { get; set; }

	public string? GeneratedBy { get; set; }
}
