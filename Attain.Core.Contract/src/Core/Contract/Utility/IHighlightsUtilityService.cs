/*
 * Declares highlight queries and acknowledgement actions, each offered as a blocking call and an
 * async twin; the lists come back as string arrays, and Done and RemindMeLater each return a
 * string.
 */
namespace Attain.Core.Contract.Utility;

using Attain.Contract.Models;
using System.Threading.Tasks;

public interface IHighlightsUtilityService : IUtilityService, IServiceWithCache
{
    string[] GetList();
    Task<string[]> GetListAsync();

    string[] GetListUnseen();
    Task<string[]> GetListUnseenAsync();

    string[] GetListFor(string version);
    Task<string[]> GetListForAsync(string version);

    string[] GetVersions();
    Task<string[]> GetVersionsAsync();

    string Done();
    Task<string> DoneAsync();

    string RemindMeLater();
    Task<string> RemindMeLaterAsync();
}
