/*
 * Four reads return string arrays (the list, unseen entries, entries for a version string, and the
 * versions); DoneAsync and RemindMeLaterAsync each return one string.
 */
using System.Threading.Tasks;

namespace Attain.Core.Contract.Services
{
    public interface IHighlightsService : ICoreService, IServiceWithCache
    {
        Task<string[]> GetListAsync();
        Task<string[]> GetListUnseenAsync();
        Task<string[]> GetListForAsync(string version);
        Task<string[]> GetVersionsAsync();
        Task<string> DoneAsync();
        Task<string> RemindMeLaterAsync();
    }
}
