/*
 * Tracks an action raised in a chat session against some record, with its type, status, who
 * performed and approved it and a reason. Changes are snapshotted into GAIChatActionHistory, and
 * an extension method maps rows to ChatActionModel.
 */
using Attain.Contract.Models;
using Attain.Module.AI.Contract.Models;
using Attain.Storage.Contract;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Attain.Module.AI.Storage;

public class GAIChatAction : SharedVersionableWithHistory<GAIChatActionHistory, int>
{
	public int Id { get; set; }
	/// <summary>
	/// The attribute names SessionId below as the key column behind this navigation.
	/// </summary>
	[ForeignKey("SessionId")]
	public virtual GAIChatSession Session { get; set; }
	public int SessionId { get; set; }
	public int? WorkspaceId { get; set; }
	public int? RecordId { get; set; }
	public string? RecordType { get; set; }
	public string? ActionType { get; set; }
	public string? Status { get; set; }
	public int? PerformedBy { get; set; }
	public string? ReasonText { get; set; }
	public int? ApprovedBy { get; set; }
	public DateTime? ApprovedOn { get; set; }
	public override int GetRecordId() => Id;
	/// <summary>
	/// Copies every field except Id, which the history type sets through its SetRecordId.
	/// </summary>
	protected override void OnCreateHistory(GAIChatActionHistory history)
	{
		history.SessionId = this.SessionId;
		history.WorkspaceId = this.WorkspaceId;
		history.RecordId = this.RecordId;
		history.RecordType = RecordType;
		history.ActionType = this.ActionType;
		history.Status = this.Status;
		history.PerformedBy = PerformedBy;
		history.ReasonText = ReasonText;
		history.ApprovedBy = this.ApprovedBy;
		history.ApprovedOn = this.ApprovedOn;
	}
}

public static class GAIChatActionExtensions
{
	/// <summary>
	/// Maps scalar fields only and never reads the Session navigation, so the session does not need
	/// to be loaded first.
	/// </summary>
	public static ChatActionModel ToModel(this GAIChatAction action) => new()
	{
		Id = action.Id,
		SessionId = action.SessionId,
		WorkspaceId = action.WorkspaceId,
		RecordId = action.RecordId,
		ActionType = action.ActionType,
		Status = action.Status,
		PerformedBy = action.PerformedBy,
		ReasonText = action.ReasonText,
		ApprovedBy = action.ApprovedBy,
		ApprovedOn = action.ApprovedOn,
	};
}
