/*
 * Declares two read-only contracts: one for log records carrying a level and message, one for
 * usage records carrying call details.
 */
using Attain.Storage.Contract;

namespace Attain.Storage.Logging.Entities
{
    public interface ILogEvidence
    {
        public string Level { get; }
        public string Message { get; }
    }

    public interface IUsageEvidence
    {
        public int Layer { get; }
        public string Component { get; }
        public string Method { get; }
        public string Params { get; }
        public string Performance { get; }
    }
}
