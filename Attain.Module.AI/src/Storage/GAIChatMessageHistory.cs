/*
 * Snapshot row for GAIChatMessage that holds nullable copies of session, role, content and
 * timestamp and is keyed back through SetRecordId.
 */
using Attain.Storage.Contract;
using System;

namespace Attain.Module.AI.Storage;

public class GAIChatMessageHistory : SharedHistory<int>
{
	public int Id { get; set; }
	public int? SessionId { get; set; }
	public string? Role { get; set; }
	public string? Content { get; set; }
	public DateTime? Timestamp { get; set; }

	public override void SetRecordId(int id)
	{
		Id = id;
	}
}
