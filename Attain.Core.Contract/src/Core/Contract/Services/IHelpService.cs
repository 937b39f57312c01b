/*
 * Looks up help by string key, and content or a resource by int id; content also takes a mobile
 * flag that defaults to false.
 */
using Attain.Contract.Models;
using System.Threading.Tasks;

namespace Attain.Core.Contract.Services
{
    public interface IHelpService : ICoreService, IServiceWithCache
    {
        Task<HelpModel> GetAsync(string key);

        Task<HelpContentModel> GetContentAsync(int id, bool mobile = false);

        Task<HelpResourceModel> GetResourceAsync(int id);
    }
}
