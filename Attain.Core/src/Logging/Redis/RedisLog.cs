/*
 * RedisLog serializes each payload to JSON and pushes it onto the left of a Redis list.
 * RedisLogDrainService pops up to a batch from the right of the same list, so entries come out
 * oldest first, and hands them to FlushAsync. Both find the list through QueueKey, so they stay
 * paired for the same settings.Instance.
 */
using Attain.Contract;
using Attain.Contract.Logging;
using Attain.Core.Logging.Alerts;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using StackExchange.Redis;
using System;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Attain.Core.Logging.Redis
{
	public sealed class RedisLog : LogWriterBase
	{
		private readonly IConnectionMultiplexer _redis;
		private readonly string _key;

		internal static string QueueKey(AttainSettings settings) => settings.Instance + ":logs:pending";

		public RedisLog(ExportFactory<IAccountContextService> accountContext, IConnectionMultiplexer redis,
			AttainSettings settings, ExportFactory<ILogAlertHooks> alertHooks)
			: base(accountContext, alertHooks)
		{
			_redis = redis;
			_key = QueueKey(settings);
		}

		protected override void Enqueue(LogPayload payload)
		{
			var json = JsonSerializer.Serialize(payload);
			// FireAndForget skips waiting for the reply, so a failed push is not reported to the
			// logging call.
			_redis.GetDatabase().ListLeftPush(_key, json, flags: CommandFlags.FireAndForget);
		}
	}

	// Drains the Redis pending list in batches.
	public sealed partial class RedisLogDrainService : BackgroundService
	{
		private readonly IConnectionMultiplexer _redis;
		private readonly IServiceScopeFactory _scopeFactory;
		private readonly RedisKey _key;
		private readonly int _batchSize;
		private readonly TimeSpan _idleDelay;

		public RedisLogDrainService(IConnectionMultiplexer redis, IServiceScopeFactory scopeFactory, AttainSettings settings)
		{
			_redis = redis;
			_scopeFactory = scopeFactory;
			_key = RedisLog.QueueKey(settings);
			// Both values are clamped to at least 1, with defaults of 500 items and 1000 ms when
			// unset.
			_batchSize = Math.Max(1, settings.Logging?.BatchSize ?? 500);
			_idleDelay = TimeSpan.FromMilliseconds(Math.Max(1, settings.Logging?.FlushIntervalMs ?? 1000));
		}

		protected override async Task ExecuteAsync(CancellationToken stoppingToken)
		{
			IDatabase db = _redis.GetDatabase();

			while (!stoppingToken.IsCancellationRequested)
			{
				try
				{
					// Pops up to _batchSize items in one call, so fewer come back when the list is
					// shorter.
					RedisValue[] items = await db.ListRightPopAsync(_key, _batchSize);
					if (items is null || items.Length == 0)
					{
						// Waits only when the list is empty, so full batches are drained back to
						// back.
						await Task.Delay(_idleDelay, stoppingToken);
						continue;
					}

					await FlushAsync(items, stoppingToken);
				}
				catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
				{
					break;
				}
				catch (Exception ex)
				{
					WriteConsole.Error($"redis log drain error: {ex}");
					// Pausing after an error keeps a failing Redis call from spinning the loop,
					// and cancellation during the pause ends the service.
					try { await Task.Delay(_idleDelay, stoppingToken); } catch (OperationCanceledException) { break; }
				}
			}
		}
	}
}
