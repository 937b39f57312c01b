namespace Attain.Core.Logging.Alerts
{
	/// <summary>Error alert to send: its key and the number of occurrences suppressed before it.</summary>
	public sealed record ErrorAlertDecision(string Key, int Suppressed);
}
