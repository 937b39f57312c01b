/*
 * Serves home sections through a request-scoped service. Both methods await Utility.Home and hand
 * back its collection of HomeSectionModel unchanged; they differ only in which Utility.Home method
 * they call.
 */
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Configuration;
using Attain.Core.Contract.Services;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Attain.Core.Services;

[ServiceExport(typeof(IHomeService), typeof(ICoreService), DependencyScope.RequestScoped), ServiceFilter]
public class HomeService(CoreDependencies coreDependencies) : CoreService(coreDependencies), IHomeService
{
    /// <summary>
    /// Both methods share a return type, so a caller can switch between them without changing how
    /// it reads the result.
    /// </summary>
    [LogBefore("get home sections latest")]
    public async Task<ICollection<HomeSectionModel>> GetSectionsLatestAsync()
    {
        return await Utility.Home.GetSectionsLatestAsync();
    }

    [LogBefore("get home sections")]
    public async Task<ICollection<HomeSectionModel>> GetSectionsAsync()
    {
        return await Utility.Home.GetSectionsAsync();
    }
}
