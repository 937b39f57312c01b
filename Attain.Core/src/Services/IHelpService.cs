using Attain.Contract.Models;
using Attain.Core.Contract;
using System.Threading.Tasks;

namespace Attain.Core.Services
{
    /// <summary>
    /// Describes a help service that is used to return details for a specific help dialog based on a defined linkref.
    /// </summary>
    public interface IHelpService : ICoreService, IServiceWithCache
    {
        /// <summary>
        /// Fetch the entire help object associated with the provided reference.
        /// </summary>
        /// <param name="key">Reference linking a help setup with a specific location in the application.</param>
        /// <returns>Help setup with all applicable contents.</returns>
        Task<HelpModel> GetAsync(string key);
        Task<HelpContentModel> GetContentAsync(int id, bool mobile = false);
        Task<HelpResourceModel> GetResourceAsync(int id);
    }
}
