/*
 * Streams progress updates to an output in Server-Sent Events form. Each report becomes one JSON
 * object with a type, a message, optional data and a UTC timestamp. It is written as a "data:"
 * line followed by a blank line that ends the event, and the writer is flushed after every event.
 */
using Attain.Contract;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace Attain.Core.Contract
{
    public class ProgressHandler : IProgressHandler
    {
        private readonly StreamWriter _writer;

        public ProgressHandler(StreamWriter writer)
        {
            _writer = writer;
        }

        public ProgressHandler(Stream outputStream)
        {
            _writer = new StreamWriter(outputStream, Encoding.UTF8);
        }

        public ProgressHandler(Stream outputStream, Encoding encoding)
        {
            _writer = new StreamWriter(outputStream, encoding);
        }

        public async Task ReportProgressAsync(string type, string message, object data = null)
        {
            var json = JsonConvert.SerializeObject(new
            {
                type,
                message,
                data,
                timestamp = DateTime.UtcNow
            });

            await _writer.WriteLineAsync($"data: {json}");
            await _writer.WriteLineAsync();
            await _writer.FlushAsync();
        }
    }
}
