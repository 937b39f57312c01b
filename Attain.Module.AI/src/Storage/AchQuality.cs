/*
 * Persists an AI rating of one CORAch record for a single quality factor, keeping the assessment
 * as JSON text and taking history snapshots through the versionable base type.
 */
using Attain.Contract.Enums;
using Attain.Contract.Models;
using Attain.Module.AI.Contract.Models;
using Attain.Storage.Contract;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations.Schema;

namespace Attain.Module.AI.Storage;

public class AchQuality : SharedVersionableWithHistory<AchQualityHistory, int>
{
	public int Id { get; set; }

	[ForeignKey("Ach")]
	public int AchId { get; set; }

	public virtual Attain.Storage.Entities.CORAch? Ach { get; set; }
	public AchievementQualityFactor Factor { get; set; }
	public int Rating { get; set; }
	public string? Assessment { get; set; }

	public override int GetRecordId()
	{
		return Id;
	}

	protected override void OnCreateHistory(AchQualityHistory history)
	{
		history.Id = Id;
		history.AchId = AchId;
		history.Factor = Factor;
		history.Rating = Rating;
		history.Assessment = Assessment;
	}

	/// <summary>
	/// A blank Assessment becomes null; other text is parsed as a DeliverableAnalysis and throws if
	/// it is not valid JSON.
	/// </summary>
	public AchQualityModel ToModel() => new()
	{
		Id = Id,
		AchId = AchId,
		Factor = Factor,
		Rating = Rating,
		Assessment = string.IsNullOrWhiteSpace(Assessment) ? null : JsonConvert.DeserializeObject<DeliverableAnalysis>(Assessment),
	};
}
