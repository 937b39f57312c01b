using Attain.Contract;
using Attain.Contract.Logging;
using Attain.Core.Logging.Alerts;
using Attain.Storage.Logging;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace Attain.Core.Logging.Channel
{
	/// <summary>
	/// Every event is queued on a bounded channel and drained in batches
	/// by <see cref="ChannelLogFlushService"/>, fully off the request path. Payloads are
	/// snapshotted at enqueue time (values only), so no request scope is needed at flush.
	/// </summary>
	public sealed class ChannelLog : LogWriterBase
	{
		private readonly ILogChannel _channel;

		public ChannelLog(ExportFactory<IAccountContextService> accountContext, ILogChannel channel,
			ExportFactory<ILogAlertHooks> alertHooks)
			: base(accountContext, alertHooks)
		{
			_channel = channel;
		}

		protected override void Enqueue(LogPayload payload) => _channel.Write(payload);
	}

	public sealed class ChannelLogFlushService : BackgroundService
	{
		// Backoff floor and ceiling for a failed flush; each failure doubles the delay up to the cap.
		private static readonly TimeSpan RetryBaseDelay = TimeSpan.FromSeconds(1);
		private const double RetryMaxDelayMs = 30000;

		// Deadline for the retry waits while draining the queue after shutdown was signalled.
		private static readonly TimeSpan ShutdownDrainBudget = TimeSpan.FromSeconds(10);

		private readonly ILogChannel _channel;
		private readonly IServiceScopeFactory _scopeFactory;
		private readonly int _batchSize;
		private readonly TimeSpan _flushInterval;

		public ChannelLogFlushService(ILogChannel channel, IServiceScopeFactory scopeFactory, AttainSettings settings)
		{
			_channel = channel;
			_scopeFactory = scopeFactory;
			_batchSize = Math.Max(1, settings.Logging?.BatchSize ?? 500);
			_flushInterval = TimeSpan.FromMilliseconds(Math.Max(1, settings.Logging?.FlushIntervalMs ?? 1000));
		}

		protected override async Task ExecuteAsync(CancellationToken stoppingToken)
		{
			ChannelReader<LogPayload> reader = _channel.Reader;
			var batch = new List<LogPayload>(_batchSize);

			while (!stoppingToken.IsCancellationRequested)
			{
				try
				{
					// Wait until at least one event is available (ends when the channel completes).
					if (!await reader.WaitToReadAsync(stoppingToken))
						break;

					// Collect up to _batchSize events, waiting at most the flush interval for more.
					batch.Clear();
					await CollectBatchAsync(reader, batch, stoppingToken);
					if (batch.Count > 0)
						await FlushWithRetryAsync(batch, stoppingToken);
					batch.Clear();
				}
				catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
				{
					break;
				}
				catch (Exception ex)
				{
					WriteConsole.Error($"log flush loop error: {ex}");
				}
			}

			// Drain anything still queued at shutdown; the drain budget bounds the retry waits.
			var drainCts = new CancellationTokenSource(ShutdownDrainBudget);
			try
			{
				if (batch.Count > 0)
					await FlushWithRetryAsync(batch, drainCts.Token);

				while (true)
				{
					batch.Clear();
					while (batch.Count < _batchSize && reader.TryRead(out var pending))
						batch.Add(pending);
					if (batch.Count == 0)
						break;

					await FlushWithRetryAsync(batch, drainCts.Token);
				}
			}
			finally
			{
				drainCts.Dispose();
			}
		}

		private async Task CollectBatchAsync(ChannelReader<LogPayload> reader, List<LogPayload> batch, CancellationToken stoppingToken)
		{
			using var window = CancellationTokenSource.CreateLinkedTokenSource(stoppingToken);
			window.CancelAfter(_flushInterval);
			try
			{
				while (batch.Count < _batchSize && reader.TryRead(out var payload))
					batch.Add(payload);
				while (batch.Count < _batchSize && await reader.WaitToReadAsync(window.Token))
					while (batch.Count < _batchSize && reader.TryRead(out var payload))
						batch.Add(payload);
			}
			catch (OperationCanceledException) when (!stoppingToken.IsCancellationRequested)
			{
				// intentional: interval elapsed
			}
		}

		/// <summary>
		/// Retries a flush with exponential backoff. On a non-transient failure the batch is
		/// handed to the salvage path instead and never re-thrown.
		/// <para>
		/// retryDelayToken aborts only the backoff wait, not the flush: once it fires, one final
		/// flush attempt is made and the batch is then given up.
		/// </para>
		/// </summary>
		private async Task FlushWithRetryAsync(List<LogPayload> batch, CancellationToken retryDelayToken)
		{
			TimeSpan delay = RetryBaseDelay;
			while (true)
			{
				try
				{
					await FlushAsync(batch, CancellationToken.None);
					return;
				}
				catch (Exception ex) when (LogFlush.IsNonTransient(ex))
				{
					// Retrying cannot help: salvage the batch and return without re-throwing,
					// so the background service keeps running.
					await LogFlush.SalvageBatchAsync(_scopeFactory, batch, ex);
					return;
				}
				catch (Exception ex)
				{
					WriteConsole.Error($"log flush failed ({batch.Count} entries), retrying in {delay.TotalSeconds:0.#}s: {ex}");
					try
					{
						await Task.Delay(delay, retryDelayToken);
					}
					catch (OperationCanceledException)
					{
						// Cancelled while backing off: make one final attempt rather than dropping the batch.
						try { await FlushAsync(batch, CancellationToken.None); }
						catch (Exception finalEx) { WriteConsole.Error($"log flush gave up on {batch.Count} entries at shutdown: {finalEx}"); }
						return;
					}

					delay = TimeSpan.FromMilliseconds(Math.Min(delay.TotalMilliseconds * 2, RetryMaxDelayMs));
				}
			}
		}

		private Task FlushAsync(List<LogPayload> batch, CancellationToken ct)
			=> LogFlush.PersistBatchAsync(_scopeFactory, batch, ct);
	}
}
