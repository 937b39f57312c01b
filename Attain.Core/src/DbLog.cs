/*
 * Writes log messages and usage timings both to the console and to the logs database through an
 * Entity Framework context. Each public logging method writes its console line first, then builds
 * the database record inside a closure and passes it to EnqAndRun. EnqAndRun queues the closure
 * and drains the queue under one lock, so every database write on an instance goes through a
 * single lock-guarded queue. Each record is stamped with the current account and request context,
 * read when the closure runs. The Log overloads and LogUsage swallow database and context
 * failures, so callers are not failed by them.
 */
using Attain.Contract;
using Attain.Contract.Enums;
using Attain.Contract.Exceptions;
using Attain.Contract.Logging;
using Attain.Storage.Logging;
using Attain.Storage.Logging.Entities;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace Attain.Core
{
    /// <summary>
    /// Registered as ILog with scoped lifetime, so code in one dependency scope shares this
    /// instance, its queue and its database context.
    /// </summary>
    [Export(typeof(ILog), DependencyScope.Scoped)]
    public class DbLog : ILog
    {
        /// <summary>
        /// Pending write closures, shared by every thread that logs through this instance and
        /// guarded by _sync.
        /// </summary>
        private readonly Queue<System.Action> _q;
        private readonly LogsDbContext _logsDb;
        private readonly ExportFactory<IAccountContextService> _accountContext;
        /// <summary>
        /// Defaults to always false. When it returns true, EnqAndRun drops the database write, but
        /// the public methods still write their console line.
        /// </summary>
        protected Func<bool> WritingLocked { get; set; }
        /// <summary>
        /// Single lock object for both enqueuing and draining _q.
        /// </summary>
        object _sync = new object();
        /// <summary>
        /// Read through the factory's Value on every access, and null-checked at each use inside
        /// the closures.
        /// </summary>
        private IAccountContextService AccountContext => _accountContext.Value;
        private LogsDbContext Db => _logsDb;

        public DbLog(LogsDbContext logsDb, ExportFactory<IAccountContextService> accountContext)
        {
            this._q = new Queue<System.Action>();
            this._logsDb = logsDb;
            _accountContext = accountContext;
            // With no override, every database write is accepted.
            WritingLocked = () => false;
        }

        /// <summary>
        /// Enqueues the closure, spins briefly, then drains the whole queue while holding the lock.
        /// A caller may therefore run closures queued by other threads. If one of them throws, the
        /// exception escapes to the caller, and the closures still queued wait for the next call.
        /// </summary>
        private void EnqAndRun(System.Action action)
        {
            if (WritingLocked()) return;
            // Enqueuing is done under the lock because Queue is not thread-safe.
            lock (_sync) _q.Enqueue(action);
            Thread.SpinWait(500);
            // Closures run while the lock is held, so two of them never use the shared database
            // context at once.
            lock (_sync) { while (_q.Count > 0) _q.Dequeue()(); }
        }

        public void Debug(string message)
        {
            // The console write comes first, so the message still reaches the console even if the
            // database write is locked out or fails.
            System.WriteConsole.Debug(message);
            Log(LogLevel.Debug, message);
        }

        public void Error(string message)
        {
            System.WriteConsole.Error(message);
            Log(LogLevel.Error, message);
        }

        public void Error(string fmt, params object[] vars)
        {
            // If fmt and vars do not match, string.Format throws FormatException here, before
            // Log's try block, so the exception reaches the caller.
            System.WriteConsole.Error(string.Format(fmt, vars));
            Log(LogLevel.Error, fmt, vars);
        }

        public void Error(Exception exception, string fmt, params object[] vars)
        {
            // The exception's ToString text follows the formatted message, in the same shape as
            // FormatExceptionMessage.
            System.WriteConsole.Error($"{string.Format(fmt, vars)} Exception: {exception}");
            Log(LogLevel.Error, exception, fmt, vars);
        }

        public void Error(ExceptionModel exception, string fmt, params object[] vars)
        {
            System.WriteConsole.Error($"{string.Format(fmt, vars)} Exception: {exception}");
            Log(LogLevel.Error, exception, fmt, vars);
        }

        public void Info(string message)
        {
            System.WriteConsole.Info(message);
            Log(LogLevel.Info, message);
        }

        public void Info(string fmt, params object[] vars)
        {
            System.WriteConsole.Info(string.Format(fmt, vars));
            Log(LogLevel.Info, fmt, vars);
        }

        public void Info(Exception exception, string fmt, params object[] vars)
        {
            System.WriteConsole.Info($"{string.Format(fmt, vars)} Exception: {exception}");
            Log(LogLevel.Info, exception, fmt, vars);
        }

        /// <summary>
        /// The message reaches the console three times, once here, once in the four-argument
        /// overload and once in Debug, then goes through Debug to the log table and through
        /// LogUsage to the usage table.
        /// </summary>
        public void TraceApi(string componentName, string method, TimeSpan timespan)
        {
            System.WriteConsole.Debug($"TRACE: {componentName} {method} {timespan}");
            TraceApi(componentName, method, timespan, "");
        }

        public void TraceApi(string componentName, string method, TimeSpan timespan, string properties)
        {
            System.WriteConsole.Debug($"TRACE: {componentName} {method} {timespan} {properties}");
            // For component "Orders", method "Get", a 1.5-second timespan and empty properties,
            // this gives "Component:Orders;Method:Get;Timespan:00:00:01.5000000;Properties:".
            var message = "Component:" + componentName + ";Method:" + method + ";Timespan:" + timespan.ToString() + ";Properties:" + properties;
            Debug(message);
            try
            {
                // The timespan is passed to the usage record as its string form, not as a
                // TimeSpan.
                LogUsage(componentName, method, timespan.ToString(), message);
            }
            catch (Exception e)
            {
                // The error is logged through the Error overload, which itself writes to the
                // console and queues a database record.
                this.Error(e, "Error writing to log '{0}'.", this.GetType().Name);
            }
        }

        public void TraceApi(string componentName, string method, TimeSpan timespan, string fmt, params object[] vars)
        {
            // The formatted text becomes the properties argument of the four-argument overload.
            System.WriteConsole.Debug($"TRACE: {componentName} {method} {timespan} {string.Format(fmt, vars)}");
            TraceApi(componentName, method, timespan, string.Format(fmt, vars));

        }

        public void Warning(string message)
        {
            System.WriteConsole.Warn(message);
            Log(LogLevel.Warning, message);
        }

        public void Warning(string fmt, params object[] vars)
        {
            System.WriteConsole.Warn(string.Format(fmt, vars));
            Log(LogLevel.Warning, fmt, vars);
        }

        public void Warning(Exception exception, string fmt, params object[] vars)
        {
            System.WriteConsole.Warn($"{string.Format(fmt, vars)} Exception: {exception}");
            Log(LogLevel.Warning, exception, fmt, vars);
        }

        #region Quick Write Calls

        /// <summary>
        /// Each Log overload differs only in how Message is built. The outer catch covers failures
        /// in EnqAndRun and in building the entity, and the inner catch covers the database save.
        /// </summary>
        public void Log(LogLevel level, string message)
        {
            try
            {
                EnqAndRun(() =>
                {
                    // Account and request context are read when the closure runs, which may be on
                    // another caller's thread during its drain.
                    var acc = AccountContext?.Get();
                    var reqCtx = AccountContext?.GetRequestContext();
                    // For a proxy account, AccountId holds the non-proxy account's Id and ProxyId
                    // holds IndividualId. Otherwise AccountId is the account's own Id and ProxyId
                    // is null. With no account, both are null.
                    var e = new SYSApiLog()
                    {
                        Level = level.ToString(),
                        Message = message,
                        Frontend = Environment.MachineName,
                        RemoteAddress = reqCtx?.RemoteHostAddress,
                        UserAgent = reqCtx?.RemoteHostUserAgent,
                        Time = DateTime.UtcNow,
                        AccountId = acc?.IsProxy == true ? acc?.NonProxyAccount?.Id : acc?.Id,
                        ProxyId = acc?.IsProxy == true ? acc?.IndividualId : null,
                        CorrelationId = reqCtx?.CorrelationId
                    };
                    // Add and SaveChanges are wrapped separately, so a failed save does not throw
                    // out of the drain loop and leave later closures queued.
                    try
                    {
                        Db.Set<SYSApiLog>()
                            .Add(e);
                        Db.SaveChanges();
                    }
                    catch (Exception)
                    {
                        //Don't let log messages fail the code.
                    }
                });
            }
            catch (Exception)
            {
                //Don't let log messages fail the code.
            }
        }

        /// <summary>
        /// Formatting happens inside the closure, so a FormatException here is swallowed by the
        /// outer catch rather than reaching the caller.
        /// </summary>
        public void Log(LogLevel level, string fmt, params object[] vars)
        {
            try
            {
                EnqAndRun(() =>
                {
                    var acc = AccountContext?.Get();
                    var reqCtx = AccountContext?.GetRequestContext();
                    var e = new SYSApiLog()
                    {
                        Level = level.ToString(),
                        Message = string.Format(fmt, vars),
                        Frontend = Environment.MachineName,
                        RemoteAddress = reqCtx?.RemoteHostAddress,
                        UserAgent = reqCtx?.RemoteHostUserAgent,
                        Time = DateTime.UtcNow,
                        AccountId = acc?.IsProxy == true ? acc?.NonProxyAccount?.Id : acc?.Id,
                        ProxyId = acc?.IsProxy == true ? acc?.IndividualId : null,
                        CorrelationId = reqCtx?.CorrelationId
                    };
                    try
                    {
                        Db.Set<SYSApiLog>()
                            .Add(e);
                        Db.SaveChanges();
                    }
                    catch (Exception)
                    {
                        //Don't let log messages fail the code.
                    }
                });
            }
            catch (Exception)
            {
                //Don't let log messages fail the code.
            }
        }

        /// <summary>
        /// The Exception is converted to ExceptionModel by an explicit cast, and that happens
        /// inside the closure. Any failure there escapes the inner try and ends in the outer catch.
        /// </summary>
        public void Log(LogLevel level, Exception exception, string fmt, params object[] vars)
        {
            try
            {
                EnqAndRun(() =>
                {
                    var acc = AccountContext?.Get();
                    var reqCtx = AccountContext?.GetRequestContext();
                    var e = new SYSApiLog()
                    {
                        Level = level.ToString(),
                        Message = FormatExceptionMessage((ExceptionModel)exception, fmt, vars),
                        Frontend = Environment.MachineName,
                        RemoteAddress = reqCtx?.RemoteHostAddress,
                        UserAgent = reqCtx?.RemoteHostUserAgent,
                        Time = DateTime.UtcNow,
                        AccountId = acc?.IsProxy == true ? acc?.NonProxyAccount?.Id : acc?.Id,
                        ProxyId = acc?.IsProxy == true ? acc?.IndividualId : null,
                        CorrelationId = reqCtx?.CorrelationId
                    };
                    try
                    {
                        Db.Set<SYSApiLog>()
                            .Add(e);
                        Db.SaveChanges();
                    }
                    catch (Exception)
                    {
                        //Don't let log messages fail the code.
                    }
                });
            }
            catch (Exception)
            {
                //Don't let log messages fail the code.
            }
        }

        /// <summary>
        /// Same as the Exception overload, but the ExceptionModel is used without conversion.
        /// </summary>
        public void Log(LogLevel level, ExceptionModel exception, string fmt, params object[] vars)
        {
            try
            {
                EnqAndRun(() =>
                {
                    var acc = AccountContext?.Get();
                    var reqCtx = AccountContext?.GetRequestContext();
                    var e = new SYSApiLog()
                    {
                        Level = level.ToString(),
                        Message = FormatExceptionMessage(exception, fmt, vars),
                        Frontend = Environment.MachineName,
                        RemoteAddress = reqCtx?.RemoteHostAddress,
                        UserAgent = reqCtx?.RemoteHostUserAgent,
                        Time = DateTime.UtcNow,
                        AccountId = acc?.IsProxy == true ? acc?.NonProxyAccount?.Id : acc?.Id,
                        ProxyId = acc?.IsProxy == true ? acc?.IndividualId : null,
                        CorrelationId = reqCtx?.CorrelationId
                    };
                    try
                    {
                        Db.Set<SYSApiLog>()
                            .Add(e);
                        Db.SaveChanges();
                    }
                    catch (Exception)
                    {
                        //Don't let log messages fail the code.
                    }
                });
            }
            catch (Exception)
            {
                //Don't let log messages fail the code.
            }
        }

        /// <summary>
        /// For fmt "Failed {0}" and vars ["x"], the result is "Failed x Exception: " followed by
        /// the exception's ToString text. A null exception throws NullReferenceException at the
        /// third Append.
        /// </summary>
        public static string FormatExceptionMessage(ExceptionModel exception, string fmt, object[] vars)
        {
            var message = new StringBuilder();
            message.Append(string.Format(fmt, vars));
            message.Append(" Exception: ");
            message.Append(exception.ToString());
            return message.ToString();
        }

        /// <summary>
        /// Unlike the Log overloads, this has no inner try around the save, so a save failure
        /// escapes the drain loop and is swallowed only by the outer catch here. The properties
        /// argument is not used in the record.
        /// </summary>
        public void LogUsage(string component, string method, string timespan, string message, params string[] properties)
        {
            try
            {
                EnqAndRun(() =>
                {
                    var acc = AccountContext?.Get();
                    var reqCtx = AccountContext?.GetRequestContext();
                    // Layer is 3 if the name starts with "API", else 2 if it ends with "UI", else
                    // 1. For example, "AccountServiceUI" gives Layer 2 and Component "Account",
                    // "BillingService" gives 1 and "Billing", and "APIGateway" gives 3 and stays
                    // "APIGateway".
                    var e = new SYSApiUsage()
                    {
                        Layer = component.StartsWith("API") ? 3 : component.EndsWith("UI") ? 2 : 1,
                        Component = component.Replace("Service", "").Replace("UI", ""),
                        Method = method,
                        Performance = timespan,
                        Frontend = Environment.MachineName,
                        RemoteAddress = reqCtx?.RemoteHostAddress,
                        UserAgent = reqCtx?.RemoteHostUserAgent,
                        Time = DateTime.UtcNow,
                        AccountId = acc?.IsProxy == true ? acc?.NonProxyAccount?.Id : acc?.Id,
                        ProxyId = acc?.IsProxy == true ? acc?.IndividualId : null,
                        CorrelationId = reqCtx?.CorrelationId
                    };
                    // A failure here is thrown out of EnqAndRun, so any closures still in the
                    // queue wait for the next call.
                    Db.Set<SYSApiUsage>()
                        .Add(e);
                    Db.SaveChanges();
                });
            }
            catch (Exception)
            {
                //Don't let log messages fail the code.
            }
        }

        #endregion
    }
}
