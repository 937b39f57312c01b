using Attain.Storage.Contract;

namespace Attain.Storage.Logging
{
    /// <summary>
    /// A mapping of the logs storage: the exported mappings that <see cref="LogsDbContext"/> configures.
    /// </summary>
    public interface ILogsStorageMapping : IStorageMapping
    {
    }
}
