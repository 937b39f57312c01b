/*
 * Groups the cache, settings, job and log factories, messaging database context factory and
 * account context into one object, so messaging services need a single constructor argument.
 */
using Attain.Core.Contract;
using Attain.Core.Contract.Cache;
using Attain.Module.Messaging.Storage;
using Attain.Contract;
using Attain.Contract.Logging;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Module.Messaging.Core
{
    [Export(DependencyScope.Scoped)]
    public class MessagingCoreDependencies : AttainModuleDependencies<MessagingDbContext>
    {
        /// <summary>
        /// Every argument goes straight to the base constructor, and the class holds no state of
        /// its own, so it only fixes the context type to MessagingDbContext.
        /// </summary>
        public MessagingCoreDependencies(IAttainCache cache, AttainSettings attainSettings, ExportFactory<IJobsService> jobsServiceFactory, ExportFactory<ILog> asyncLogFactory, IDbContextFactory<MessagingDbContext> asyncDbFactory, IAccountContextService accountContextService) : base(cache, attainSettings, jobsServiceFactory, asyncLogFactory, asyncDbFactory, accountContextService)
        {
        }
    }
}
