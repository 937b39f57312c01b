/*
 * Persists one AI analysis of a CORAch record, holding a confidence score, who generated it and
 * the result as raw JSON text, with history snapshots made through the versionable base type.
 */
using Attain.Contract.Models;
using Attain.Module.AI.Contract.Models;
using Attain.Storage.Contract;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations.Schema;

namespace Attain.Module.AI.Storage;

public class AchAnalysis : SharedVersionableWithHistory<AchAnalysisHistory, int>
{
	public int Id { get; set; }

	[ForeignKey("Ach")]
	public int AchId { get; set; }

	public virtual Attain.Storage.Entities.CORAch? Ach { get; set; }

	public int Confidence { get; set; }

	public string GeneratedBy { get; set; } = default!;

	public string? Result { get; set; } = default!;

	public override int GetRecordId()
	{
		return Id;
	}

	protected override void OnCreateHistory(AchAnalysisHistory history)
	{
		history.Id = Id;
		history.AchId = AchId;
		history.Confidence = Confidence;
		history.GeneratedBy = GeneratedBy;
		history.Result = Result;
	}

	/// <summary>
	/// GeneratedAt is the base ModifiedAt rather than a stored column; a blank Result maps to null,
	/// and any other text is parsed as JSON, so malformed text throws here.
	/// </summary>
	public AchAnalysisModel ToModel() => new()
	{
		Id = Id,
		AchId = AchId,
		Confidence = Confidence,
		GeneratedBy = GeneratedBy,
		GeneratedAt = base.ModifiedAt,
		Result = string.IsNullOrWhiteSpace(Result) ? null : JsonConvert.DeserializeObject<AchAnalysisResultModel>(Result),
	};
}
