/*
 * Gives module services a shared base that takes everything from one dependency bundle at
 * construction: the cache, the account context, the jobs factory, and the factories for database
 * contexts and loggers. The database context and the logger are held in ThreadLocal slots. Each
 * thread that reads Db or Log gets its own instance, made from the stored factory on that thread's
 * first read and reused by later reads on the same thread. The non-generic subclass fixes the
 * storage type to AttainDbContext.
 */
using Attain.Contract;
using Attain.Core.Contract.Cache;
using Attain.Storage;
using Attain.Storage.Contract;
using Microsoft.EntityFrameworkCore;
using System;
using System.Threading;

namespace Attain.Core.Contract
{
    public abstract class AttainModuleService
        : AttainModuleService<AttainDbContext>, IServiceWithCache
    {
        protected AttainModuleService(AttainModuleDependencies coreDependencies)
            : base(coreDependencies)
        {
            
        }
    }

    public abstract class AttainModuleService<
        TStorageContext>
        : IServiceWithCache
        where TStorageContext : StorageContext
    {
        public IAttainCache Cache { get; private set; }

        protected IDbContextFactory<TStorageContext> _asyncDbFactory;

        private ThreadLocal<TStorageContext> _asyncDb;
        protected TStorageContext Db
        {
            get
            {
                // The first read on a thread runs the ThreadLocal initializer, which calls
                // CreateDbContext; later reads on the same thread return that same context rather
                // than a new one.
                var db = _asyncDb.Value;
                // If the factory returned null, every access from that thread throws
                // ArgumentNullException named Db.
                ArgumentNullException.ThrowIfNull(db, nameof(Db));
                return db;
            }
        }

        internal Microsoft.Extensions.DependencyInjection.ExportFactory<Attain.Contract.Logging.ILog> _asyncLogFactory;
        private ThreadLocal<Attain.Contract.Logging.ILog> _asyncLog;
        protected Attain.Contract.Logging.ILog Log
        {
            get
            {
                var log = _asyncLog.Value;
                ArgumentNullException.ThrowIfNull(log, nameof(Log));
                return log;
            }
        }

        protected IAccountContext AccountContext { get; private set; }

        private Microsoft.Extensions.DependencyInjection.ExportFactory<IJobsService> _jobsServiceFactory;
        protected IJobsService Jobs
        {
            get
            {
                return _jobsServiceFactory.Value;
            }
        }

        protected AttainModuleService(AttainModuleDependencies<TStorageContext> coreDependencies)
        {
            AccountContext = coreDependencies.AccountContext;
            this.Cache = coreDependencies.Cache;
            _asyncDbFactory = coreDependencies.AsyncDbFactory;
            _asyncDb = new ThreadLocal<TStorageContext>(() => {
                return _asyncDbFactory.CreateDbContext();
            });
            _asyncLogFactory = coreDependencies.AsyncLogFactory;
            _asyncLog = new ThreadLocal<Attain.Contract.Logging.ILog>(() => {
                return _asyncLogFactory.Value;
            });
            _jobsServiceFactory = coreDependencies.JobsServiceFactory;
        }
    }
}
