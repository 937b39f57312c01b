/*
 * Bundles the cache, settings, job and log factories, the AI database context factory and the
 * account context into one scoped object. The constructor hands each of these to the shared module
 * base unchanged, so AI services take a single constructor argument.
 */
using Microsoft.EntityFrameworkCore;
using Attain.Contract;
using Attain.Core.Contract;
using Attain.Core.Contract.Cache;
using Microsoft.Extensions.DependencyInjection;
using Attain.Module.AI.Storage;
using Attain.Contract.Logging;

namespace Attain.Module.AI.Core
{
    [Export(DependencyScope.Scoped)]
    public class AiCoreDependencies : AttainModuleDependencies<AiAttainDbContext>
    {
        public AiCoreDependencies(IAttainCache cache, AttainSettings attainSettings, ExportFactory<IJobsService> jobServiceFactory, ExportFactory<ILog> asyncLogFactory, IDbContextFactory<AiAttainDbContext> asyncDbFactory, IAccountContextService accountContextService)
            : base(cache, attainSettings, jobServiceFactory, asyncLogFactory, asyncDbFactory, accountContextService)
        {
        }
    }
}
