/*
 * Snapshot row for GAIChatAction with every field nullable, so the action's own nullable values
 * pass through unchanged; SetRecordId stores the source action's Id.
 */
using Attain.Storage.Contract;
using System;

namespace Attain.Module.AI.Storage;

public class GAIChatActionHistory : SharedHistory<int>
{
	public int Id { get; set; }
	public int? SessionId { get; set; }
	public int? WorkspaceId { get; set; }
	public int? RecordId { get; set; }
	public string? RecordType { get; set; }
	public string? ActionType { get; set; }
	public string? Status { get; set; }
	public int? PerformedBy { get; set; }
	public string? ReasonText { get; set; }
	public int? ApprovedBy { get; set; }
	public DateTime? ApprovedOn { get; set; }
	public override void SetRecordId(int id)
	{
		this.Id = id;
	}
}
