/*
 * Snapshot row for AchQuality whose nullable fields receive the copies made in its
 * OnCreateHistory, with SetRecordId writing the source Id.
 */
using Attain.Storage.Contract;

namespace Attain.Module.AI.Storage;

public class AchQualityHistory : SharedHistory<int>
{
	public int Id { get; set; }
	public int? AchId { get; set; }
	public Attain.Contract.Enums.AchievementQualityFactor? Factor { get; set; }
	public int? Rating { get; set; }
	public string? Assessment { get; set; }

	public override void SetRecordId(int id)
	{
		Id = id;
	}
}
