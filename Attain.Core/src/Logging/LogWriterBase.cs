/*
 * Each public call formats its message, writes it to the console, then PersistLog or PersistUsage
 * builds a LogPayload through Snapshot and passes it to the subclass's Enqueue. Error with an
 * Exception and every usage record then go to RaiseAlert. Failures while snapshotting, enqueuing
 * or running a hook are caught and dropped, so they do not reach the caller, but a bad format
 * string in string.Format still throws before any of that happens.
 */
using Attain.Contract;
using Attain.Contract.Enums;
using Attain.Contract.Exceptions;
using Attain.Contract.Logging;
using Attain.Contract.Models;
using Attain.Core.Logging.Alerts;
using Attain.Storage.Logging;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Text;

namespace Attain.Core.Logging
{
	/// <summary>
	/// Shared logging engine: every message is written to the console, snapshotted together
	/// with the request and account context into a <see cref="LogPayload"/> and handed to the
	/// backend's <see cref="Enqueue"/>. Errors and usage records are also passed to the alert hooks.
	/// </summary>
	public abstract class LogWriterBase : ILog
	{
		private readonly ExportFactory<IAccountContextService> _accountContext;
		private readonly ExportFactory<ILogAlertHooks> _alertHooks;

		/// <summary>
		/// With no hook factory, _alertHooks stays null and RaiseAlert returns at once, so this
		/// writer never alerts.
		/// </summary>
		protected LogWriterBase(ExportFactory<IAccountContextService> accountContext) : this(accountContext, null) { }

		protected LogWriterBase(ExportFactory<IAccountContextService> accountContext, ExportFactory<ILogAlertHooks> alertHooks)
		{
			_accountContext = accountContext;
			_alertHooks = alertHooks;
		}

		private IAccountContextService AccountContext => _accountContext.Value;

		public void Debug(string message) { }

		public void Info(string message)
		{
			WriteConsole.Info(message);
			PersistLog(LogLevel.Info, message);
		}

		public void Info(string fmt, params object[] vars)
		{
			var message = string.Format(fmt, vars);
			WriteConsole.Info(message);
			PersistLog(LogLevel.Info, message);
		}

		public void Info(Exception exception, string fmt, params object[] vars)
		{
			var message = FormatException(exception, fmt, vars);
			WriteConsole.Info(message);
			PersistLog(LogLevel.Info, message);
		}

		public void Warning(string message)
		{
			WriteConsole.Warn(message);
			PersistLog(LogLevel.Warning, message);
		}

		public void Warning(string fmt, params object[] vars)
		{
			var message = string.Format(fmt, vars);
			WriteConsole.Warn(message);
			PersistLog(LogLevel.Warning, message);
		}

		public void Warning(Exception exception, string fmt, params object[] vars)
		{
			var message = FormatException(exception, fmt, vars);
			WriteConsole.Warn(message);
			PersistLog(LogLevel.Warning, message);
		}

		public void Error(string message)
		{
			WriteConsole.Error(message);
			PersistLog(LogLevel.Error, message);
		}

		public void Error(string fmt, params object[] vars)
		{
			var message = string.Format(fmt, vars);
			WriteConsole.Error(message);
			PersistLog(LogLevel.Error, message);
		}

		public void Error(Exception exception, string fmt, params object[] vars)
		{
			var message = FormatException(exception, fmt, vars);
			WriteConsole.Error(message);
			var payload = PersistLog(LogLevel.Error, message);
			// PersistLog returns null when snapshotting or enqueuing failed. A fresh Snapshot is
			// then passed so the hook still gets the request and account context, though without
			// Level or Message.
			RaiseAlert(hooks => hooks.OnError(exception, payload ?? Snapshot(LogPayloadKind.Log)));
		}

		public void Error(ExceptionModel exception, string fmt, params object[] vars)
		{
			var message = FormatException(exception, fmt, vars);
			WriteConsole.Error(message);
			PersistLog(LogLevel.Error, message);
		}

		public void TraceApi(string componentName, string method, TimeSpan timespan) => TraceApi(componentName, method, timespan, "");

		public void TraceApi(string componentName, string method, TimeSpan timespan, string properties)
			=> PersistUsage(componentName, method, timespan.ToString(), string.IsNullOrWhiteSpace(properties) ? null : properties);

		public void TraceApi(string componentName, string method, TimeSpan timespan, string fmt, params object[] vars)
			=> TraceApi(componentName, method, timespan, string.Format(fmt, vars));

		protected abstract void Enqueue(LogPayload payload);

		/// <summary>
		/// Returns the payload that was enqueued, or null on any failure, so that Error can tell
		/// whether it must build its own context.
		/// </summary>
		private LogPayload PersistLog(LogLevel level, string message)
		{
			try
			{
				var payload = Snapshot(LogPayloadKind.Log);
				payload.Level = level.ToString();
				payload.Message = message;
				Enqueue(payload);
				return payload;
			}
			catch { }
			return null;
		}

		private void PersistUsage(string component, string method, string performance, string parameters = null)
		{
			try
			{
				var payload = Snapshot(LogPayloadKind.Usage);
				// Layer rules, tested in order: "APIGateway" gives 3, "AccountUI" gives 2 and
				// "AccountService" gives 1. Since the API check comes first, "APIUI" gives 3.
				payload.Layer = component.StartsWith("API") ? 3 : component.EndsWith("UI") ? 2 : 1;
				// The "Service" and "UI" substrings are removed wherever they appear, so
				// "AccountService" and "AccountUI" both become "Account".
				payload.Component = component.Replace("Service", "").Replace("UI", "");
				payload.Method = method;
				payload.Params = parameters;
				payload.Performance = performance;
				Enqueue(payload);
				// Reached only if Enqueue did not throw. A failed enqueue skips the usage hook.
				RaiseAlert(hooks => hooks.OnUsage(payload));
			}
			catch { }
		}

		private void RaiseAlert(Action<ILogAlertHooks> hook)
		{
			// A null factory means alerting is switched off for this writer.
			if (_alertHooks == null) return;
			try
			{
				hook(_alertHooks.Value);
			}
			catch { }
		}

		private LogPayload Snapshot(LogPayloadKind kind)
		{
			var pending = new LogPayload
			{
				Kind = kind,
				Frontend = Environment.MachineName,
				Time = DateTime.UtcNow
			};

			// Kind, Frontend and Time are set before this block, so a payload that fails here
			// still carries them.
			try
			{
				var account = AccountContext?.Get();
				RequestContextModel request = null;
				// Kept separate so that a failing request lookup still lets the account fields
				// below be filled.
				try
				{
					request = AccountContext?.GetRequestContext();
				}
				catch { }
				var remote = Attain.Core.Contract.Misc.Utils.StripPort(request?.RemoteHostAddress);
				pending.RemoteAddress = string.IsNullOrWhiteSpace(remote) ? "0.0.0.0" : Truncate(remote, 45);
				pending.UserAgent = Truncate(request?.RemoteHostUserAgent, 1024);
				// A correlation ID on the request wins, and AlertScope's is used only when the
				// request has none.
				pending.CorrelationId = request?.CorrelationId ?? AlertScope.CorrelationId;
				// For a proxy account, AccountId holds the non-proxy account's Id and ProxyId
				// holds the IndividualId. Otherwise AccountId is the account's own Id and ProxyId
				// is null.
				pending.AccountId = account?.IsProxy == true ? account?.NonProxyAccount?.Id : account?.Id;
				pending.ProxyId = account?.IsProxy == true ? account?.IndividualId : null;
			}
			catch { /* resolving logging context must never break application flow */ }

			return pending;
		}

		/// <summary>
		/// Null passes through unchanged, and a 50-character value with a maximum of 45 keeps its
		/// first 45 characters.
		/// </summary>
		private static string Truncate(string value, int maxLength) =>
			value == null || value.Length <= maxLength ? value : value.Substring(0, maxLength);

		private static string FormatException(Exception exception, string fmt, object[] vars) =>
			string.Format(fmt, vars) + " Exception: " + exception;

		private static string FormatException(ExceptionModel exception, string fmt, object[] vars)
		{
			var sb = new StringBuilder();
			sb.Append(string.Format(fmt, vars));
			sb.Append(" Exception: ");
			sb.Append(exception);
			return sb.ToString();
		}
	}
}
