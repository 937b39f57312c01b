/*
 * Snapshot row for AchAnalysis whose fields are nullable copies of the source, with SetRecordId
 * writing the source row's Id into Id.
 */
using Attain.Storage.Contract;

namespace Attain.Module.AI.Storage;

public class AchAnalysisHistory : SharedHistory<int>
{
	public int Id { get; set; }

	public int? AchId { get; set; }

	public int? Confidence { get; set; }

	public string? GeneratedBy { get; set; }

	public string? Result { get; set; }

	public override void SetRecordId(int id)
	{
		Id = id;
	}
}
