/*
 * Declares the help lookups, each as a blocking call with a Task-returning twin, keyed by a string
 * for help entries and by an int id for content and resources.
 */
namespace Attain.Core.Contract.Utility;

using Attain.Contract.Models;
using System.Threading.Tasks;

public interface IHelpUtilityService : IUtilityService, IServiceWithCache
{
    /* Help Content (metadata) */
    Task<HelpModel> GetAsync(string key);
    HelpModel Get(string key);

    /* Content (metadata) */
    Task<HelpContentModel> GetContentAsync(int id, bool mobile);
    HelpContentModel GetContent(int id, bool mobile);

    /* Read more (additional resources) */
    Task<HelpResourceModel> GetResourceAsync(int id);
    HelpResourceModel GetResource(int id);
}
