/*
 * Reads security settings for an item given its int id and type string.
 */
using Attain.Contract.Models;
using System.Threading.Tasks;

namespace Attain.Core.Contract.Services
{
    public interface ISecurityService : ICoreService, IServiceWithCache
    {
        Task<SecuritySettingsModel> GetSecuritySettingsAsync(int id, string type);
    }
}
