using Attain.Contract;
using Attain.Contract.Logging;
using System;
using System.Threading.Channels;

namespace Attain.Core.Logging.Channel
{
	/// <summary>
	/// Bounded, multi-producer/single-consumer channel holding snapshots awaiting the
	/// background flush. Snapshotting at enqueue time (request thread) keeps the flush
	/// independent of any request scope.
	/// </summary>
	public sealed class LogChannel : ILogChannel
	{
		private readonly Channel<LogPayload> _channel;

		public LogChannel(AttainSettings settings)
		{
			var capacity = Math.Max(1, settings.Logging?.MaxQueueLength ?? 10000);
			_channel = System.Threading.Channels.Channel.CreateBounded<LogPayload>(new BoundedChannelOptions(capacity)
			{
				FullMode = BoundedChannelFullMode.Wait,
				SingleReader = true,
				SingleWriter = false
			});
		}

		public ChannelReader<LogPayload> Reader => _channel.Reader;

		public void Write(LogPayload payload)
		{
			// The queue is bounded so a stalled flush cannot grow memory without limit:
			// when full, the writer waits for space instead of dropping the entry.
			if (_channel.Writer.TryWrite(payload))
				return;

			_channel.Writer.WriteAsync(payload).AsTask().GetAwaiter().GetResult();
		}
	}
}
