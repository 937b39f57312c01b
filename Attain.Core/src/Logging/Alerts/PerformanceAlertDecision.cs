namespace Attain.Core.Logging.Alerts
{
	/// <summary>Performance alert to send: its key and the number of occurrences suppressed before it.</summary>
	public sealed record PerformanceAlertDecision(string Key, int Suppressed);
}
