/*
 * Stores one message in a chat session with its role, content and timestamp, plus navigations to
 * its attachments and tool calls; snapshots go to GAIChatMessageHistory.
 */
using Attain.Storage.Contract;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace Attain.Module.AI.Storage;

public class GAIChatMessage : SharedVersionableWithHistory<GAIChatMessageHistory, int>
{
	public int Id { get; set; }

	[ForeignKey("SessionId")]
	public virtual GAIChatSession Session { get; set; }
	public int SessionId { get; set; }
	public string Role { get; set; } = string.Empty;
	public string Content { get; set; } = string.Empty;
	public DateTime Timestamp { get; set; }
	public virtual ICollection<GAIChatAttachment> Attachments { get; set; } = new List<GAIChatAttachment>();
	public virtual ICollection<GAIChatToolCall> ToolCalls { get; set; } = new List<GAIChatToolCall>();

	public override int GetRecordId()
	{
		return Id;
	}

	/// <summary>
	/// Only the four scalar fields are snapshotted; attachments and tool calls are not, and Id is
	/// set through SetRecordId on the history.
	/// </summary>
	protected override void OnCreateHistory(GAIChatMessageHistory history)
	{
		history.SessionId = this.SessionId;
		history.Role = this.Role;
		history.Content = this.Content;
		history.Timestamp = this.Timestamp;
	}
}
