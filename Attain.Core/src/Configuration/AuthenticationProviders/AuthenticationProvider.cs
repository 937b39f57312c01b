/*
 * Base class for sign-in providers: subclasses supply Type, Authenticate and Expire, and the base
 * gives them a database context and a log. Each thread gets its own context, created from the
 * injected factory the first time that thread reads Db, so concurrent sign-ins never share a
 * context instance. Disposal runs the OnDisposing hook at most once.
 */
using System;
using System.Threading;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.EntityFrameworkCore;
using Attain.Storage;
using Attain.Core.Contract;
using Attain.Core.Contract.Configuration;
using Attain.Core.Contract.Misc;
using Attain.Contract.Logging;

namespace Attain.Core.Configuration.AuthenticationProviders
{
    public abstract class AuthenticationProvider : IAuthenticationProvider, IDisposable
    {
        readonly IDbContextFactory<AttainDbContext> _asyncDbFactory;
        readonly ThreadLocal<AttainDbContext> _dbContext;
        readonly ExportFactory<ILog> _logService;

        public abstract string Type { get; }

        public abstract bool Authenticate(string username, string password, out string message);
        public abstract void Expire(string username);

        protected AttainDbContext Db
        {
            // Throws AttainException when the factory hands back null, so subclasses can use Db
            // without their own null checks.
            get { return _dbContext.Value ?? throw new AttainException("Cannot instantiate the db context."); }
        }

        protected ILog Log
        {
            get { return _logService.Value; }
        }

        public AuthenticationProvider(UtilityDependencies utilityDependencies)
        {
            _asyncDbFactory = utilityDependencies.AsyncDbFactory;
            _logService = utilityDependencies.AsyncLogFactory;

            _dbContext = new ThreadLocal<AttainDbContext>(() => {
                return _asyncDbFactory.CreateDbContext();
            }, true);
        }

        bool _disposed = false;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Repeated Dispose calls return here, so OnDisposing runs only on the first call with
            // disposing set.
            if (_disposed) return;

            if (disposing)
            {
                OnDisposing();
                foreach (var db in _dbContext.Values)
                {
                    db?.Dispose();
                }
                _dbContext.Dispose();
            }
            _disposed = true;
        }

        protected virtual void OnDisposing()
        {
        }


        AttainDbContext CreateDbContext()
        {
            return _asyncDbFactory.CreateDbContext();
        }
    }
}
