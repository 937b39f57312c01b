using Attain.Contract.Enums;
using Attain.Contract.Models;
using Attain.Core.Contract;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Attain.Core.Services
{
    public interface IEtlService : ICoreService, IServiceWithCache
    {
        Task<int> PerformETLAsync(byte[] data, string uri, ExtractSource source);
        Task<ICollection<EtlLogModel>> GetLatestLogAsync();
    }
}
