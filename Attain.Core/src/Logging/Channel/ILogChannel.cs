/*
 * Queue of LogPayload values: producers call Write, and a consumer drains Reader.
 */
using System.Threading.Channels;

namespace Attain.Core.Logging.Channel
{
    public interface ILogChannel
    {
        ChannelReader<LogPayload> Reader { get; }
        void Write(LogPayload payload);

    }
}
