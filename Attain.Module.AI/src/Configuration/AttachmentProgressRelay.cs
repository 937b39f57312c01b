using Attain.Contract;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Attain.Module.AI.Configuration;

/// <summary>
/// Attachment-processing lifecycle update published to clients.
/// </summary>
public sealed record AttachmentProgressEvent(int MessageId, int AttachmentId, string Status, string Text, int Percent);

/// <summary>
/// An <see cref="IProgressHandler"/> that forwards the extractors' existing (type, message, data) progress calls as bucketed <see cref="AttachmentProgressEvent"/>s
/// while delegating to the inner handler.
/// </summary>
public sealed partial class AttachmentProgressRelay : IProgressHandler
{
	private readonly IProgressHandler _inner;
	private readonly Action<AttachmentProgressEvent> _publish;
	private int _percent;

	public AttachmentProgressRelay(IProgressHandler inner, Action<AttachmentProgressEvent> publish)
	{
		_inner = inner ?? throw new ArgumentNullException(nameof(inner));
		_publish = publish ?? throw new ArgumentNullException(nameof(publish));
	}

	public int? MessageId { get; private set; }
	public int? AttachmentId { get; private set; }
	public string? FileName { get; private set; }

	/// <summary>True once <see cref="Bind"/> has named the message and attachment.</summary>
	public bool IsBound => MessageId.HasValue && AttachmentId.HasValue;

	/// <summary>The furthest percent an extraction has reported so far; 0..100.</summary>
	public int Percent => _percent;

	public void Bind(int messageId, int attachmentId, string fileName)
	{
		MessageId = messageId;
		AttachmentId = attachmentId;
		FileName = fileName;
	}

	public async Task ReportProgressAsync(string type, string? message, object? data = null)
	{
		await _inner.ReportProgressAsync(type, message, data);
		if (!IsBound) return;

		string status = type switch
		{
			"error" => "error",
			"complete" => "ready",
			_ => "reading",
		};
		_percent = status == "ready" ? 100 : EstimatePercent(data, _percent);
		_publish(new AttachmentProgressEvent(MessageId!.Value, AttachmentId!.Value, status, message ?? string.Empty, _percent));
	}

	/// <summary>
	/// Maps an extractor's finer-grained stage onto a monotonic percent: upload/parse fixed early marks, a (step,total) stage scaled into its
	/// band, and per-page ticks creeping below a band's ceiling. Any percent below <paramref name="last"/> is clamped back to it so progress never regresses, and
	/// 99 is the ceiling until the terminal ready event sets 100.
	/// </summary>
	internal static int EstimatePercent(object? data, int last)
	{
		string? stage = ReadString(data, "stage");
		if (stage == null) return last;

		int estimate;
		int? step = ReadInt(data, "step"), total = ReadInt(data, "total");
		switch (stage)
		{
			case "upload": estimate = 10; break;
			case "parse": estimate = 25; break;
			case "images": estimate = Band(30, 60, step, total, last); break;
			case "sheets": estimate = Band(30, 60, step, total, last); break;
			case "sections": estimate = Band(60, 90, step, total, last); break;
			case "summary": estimate = 92; break;
			default: estimate = last; break;
		}
		return Math.Max(last, Math.Min(99, estimate)); // never below the furthest percent yet, never the terminal 100
	}

	private static int Band(int from, int to, int? step, int? total, int last) =>
		step != null && total is > 0
			? from + (int)Math.Round((to - from) * Math.Clamp((double)step / (double)total, 0d, 1d)) // on a sub-step, move within the band by completed/total
			: Math.Min(to - 2, Math.Max(from, last + 4)); // no sub-step: creep just ahead of whatever has been shown

	private static string? ReadString(object? data, string name) => data?.GetType().GetProperty(name)?.GetValue(data)?.ToString();
	private static int? ReadInt(object? data, string name) => data?.GetType().GetProperty(name)?.GetValue(data) is int v ? v : null;
}
