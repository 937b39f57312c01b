using Attain.Core.Contract;
using System.Threading.Tasks;

namespace Attain.Core.Services
{
    public interface IStatusesService : ICoreService, IServiceWithCache
    {
        Task<bool> SetFieldAsync(int id, string field, string value);
    }
}
