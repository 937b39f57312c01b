using StackExchange.Redis;
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Attain.Core.Logging.Redis
{
	/// <summary>
	/// The flush of a drained batch: each popped item is the JSON of a <see cref="LogPayload"/>
	/// (as <see cref="RedisLog"/> pushed it); the batch is saved in one go through
	/// <see cref="LogFlush"/>, and on a non-transient SQL error entry by entry.
	/// </summary>
	public sealed partial class RedisLogDrainService
	{
		private async Task FlushAsync(RedisValue[] items, CancellationToken ct)
		{
			var batch = new List<LogPayload>(items.Length);
			foreach (RedisValue item in items)
			{
				if (item.IsNullOrEmpty) continue;
				LogPayload payload = JsonSerializer.Deserialize<LogPayload>(item.ToString());
				if (payload != null) batch.Add(payload);
			}
			if (batch.Count == 0) return;

			try
			{
				await LogFlush.PersistBatchAsync(_scopeFactory, batch, ct);
			}
			catch (Exception ex) when (LogFlush.IsNonTransient(ex))
			{
				await LogFlush.SalvageBatchAsync(_scopeFactory, batch, ex);
			}
		}
	}
}
