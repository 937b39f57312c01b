/*
 * Versionable row, kept without history, that records an access time for a chat message together
 * with its session, system prompt and deployment name.
 */
using Attain.Storage.Contract;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Attain.Module.AI.Storage;

public class GAIChatAccessLog : SharedVersionable<int>
{
	public int Id { get; set; }
	public int SessionId { get; set; }

	[ForeignKey("SessionId")]
	public virtual GAIChatSession Session { get; set; }
	public int MessageId { get; set; }

	[ForeignKey("MessageId")]
	public virtual GAIChatMessage Message { get; set; }
	public int SystemPromptId { get; set; }

	[ForeignKey("SystemPromptId")]
	public virtual GAIChatSystemPrompt SystemPrompt { get; set; }
	public DateTime AccessedAt { get; set; }
	/// <summary>
	/// Defaults to an empty string so new rows never carry a null name.
	/// </summary>
	public string DeploymentName { get; set; } = string.Empty;
}
