using System;
using System.Net;
using System.Text;

namespace Attain.Core.Logging.Alerts
{
	/// <summary>
	/// Markup for alert emails.
	/// </summary>
	public static class AlertDescriptions
	{
		/// <summary>Correlation ID as its own line, or empty when there is none to report.</summary>
		public static string CorrelationLine(Guid? correlationId) =>
			correlationId is Guid id && id != Guid.Empty ? $"Correlation ID: {id}<br/>" : string.Empty;

		/// <summary>
		/// Tells the recipient this email summarises more occurrences than the one that
		/// triggered it — without this, a noisy but suppressed key looks like a one-off.
		/// Empty when nothing was suppressed.
		/// </summary>
		public static string SuppressedLine(int suppressed, string sameAs, TimeSpan window)
		{
			if (suppressed <= 0) return string.Empty;

			var minutes = window.TotalMinutes.ToString("0");
			return $"Suppressed: {suppressed} more {sameAs} since the previous email (one email per {minutes} minutes)<br/>";
		}

		public static string ExceptionChain(Exception error)
		{
			var sb = new StringBuilder();
			int count = 1;
			for (var inner = error; inner != null; inner = inner.InnerException, count++)
			{
				sb.Append($"Exception {count}: {WebUtility.HtmlEncode(inner.GetType().Name)}<br/>" +
						  $"Message {count}: {WebUtility.HtmlEncode(inner.Message)}<br/>" +
						  $"Stack Trace {count}: {WebUtility.HtmlEncode(inner.StackTrace)}<br/>&nbsp;<br/>");
			}
			return sb.ToString();
		}

		public static string ForError(
			Exception error,
			string level,
			string frontend,
			string remoteAddress,
			string userAgent,
			DateTime time,
			int? accountId,
			int? proxyId,
			Guid? correlationId = null,
			int suppressed = 0,
			TimeSpan? window = null)
		{
			var sb = new StringBuilder();
			sb.Append($"Level: {WebUtility.HtmlEncode(level)}<br/>Remote Address: {WebUtility.HtmlEncode(remoteAddress)}<br/>User Agent: {WebUtility.HtmlEncode(userAgent)}<br/>Time: {time}<br/>");
			sb.Append($"Frontend: {WebUtility.HtmlEncode(frontend)}<br/>Account ID: {accountId}<br/>Proxy ID: {proxyId}<br/>");
			sb.Append(CorrelationLine(correlationId));
			sb.Append(SuppressedLine(suppressed, $"errors of type {WebUtility.HtmlEncode(error.GetType().Name)}", window ?? AlertGate.DefaultWindow));
			sb.Append("&nbsp;<br/>");
			sb.Append(ExceptionChain(error));
			return sb.ToString();
		}

		/// <summary>Resolved-context overload: reads the identifying fields off the logged row.</summary>
		public static string ForError(Exception error, LogPayload context, int suppressed, TimeSpan window) =>
			ForError(error,
				level: "Error",
				frontend: context.Frontend,
				remoteAddress: context.RemoteAddress,
				userAgent: context.UserAgent,
				time: context.Time,
				accountId: context.AccountId,
				proxyId: context.ProxyId,
				correlationId: context.CorrelationId,
				suppressed: suppressed,
				window: window);
	}
}
