using Attain.Contract;
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Configuration;
using Attain.Core.Contract.Utility;
using Attain.Core.Contract.Misc;
using Attain.Storage.Entities;
using Attain.Storage.Logging;
using Attain.Storage.Logging.Entities;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Attain.Core.Utility
{
    /// <summary>
    /// A utility service to persist tracing from the device, both frontend
    /// (<see cref="WebLogModel"/> / <see cref="WebUsageModel"/>) and backend
    /// (<see cref="APILogModel"/> / <see cref="APIUsageModel"/>).
    /// </summary>
    [ServiceFilter]
    [ServiceExport(typeof(IUsageUtilityService), typeof(IUtilityService))]
    public class UsageUtilityService : UtilityService, IUsageUtilityService
    {
        public UsageUtilityService(CoreDependencies coreDependencies, LogsDbContext logsDb, IAccountContextService accountContextService)
            : base(coreDependencies)
        {
            this._logsDb = logsDb;
            this._accountContextService = accountContextService;
        }

        #region Properties

        private readonly LogsDbContext _logsDb;
        private readonly IAccountContextService _accountContextService;

        private const int RemoteAddressMaxLength = 45;  // an IPv6 address, without port
        private const int UserAgentMaxLength = 1024;
        private const int LevelMaxLength = 256;
        private const string DefaultLevel = "Info";
        private static readonly TimeSpan MaxEventAge = TimeSpan.FromHours(24);

        /// <summary>
        /// The identity and request facts every frontend message of a batch shares.
        /// </summary>
        private sealed class TelemetryContext
        {
            public string RemoteAddress { get; set; }
            public string UserAgent { get; set; }
            public Guid? CorrelationId { get; set; }

            public int? AccountId { get; set; }
            public int? ProxyId { get; set; }

            public DateTime ReceivedAt { get; set; }
        }

        #endregion

        #region Public methods

        /// <inheritdoc/>
        public async Task SaveLogAsync(WebLogModel model)
        {
            ArgumentNullException.ThrowIfNull(model, nameof(model));

            var entity = NewLog(model, Context()) ?? throw new ArgumentException(
                "A frontend log entry must carry a message.", nameof(model));

            _logsDb.Set<SYSWebLog>().Add(entity);
            await _logsDb.SaveChangesAsync();
        }

        /// <inheritdoc/>
        public async Task SaveUsageAsync(WebUsageModel model)
        {
            ArgumentNullException.ThrowIfNull(model, nameof(model));

            var entity = NewUsage(model, Context()) ?? throw new ArgumentException(
                "A frontend usage entry must name its component and method.", nameof(model));

            _logsDb.Set<SYSWebUsage>().Add(entity);
            await _logsDb.SaveChangesAsync();
        }

        /// <inheritdoc/>
        [NoTrace]
        public async Task SaveBatchAsync(WebTelemetryBatchModel batch)
        {
            ArgumentNullException.ThrowIfNull(batch, nameof(batch));

            if (batch.Count == 0)
                return;

            var context = Context();

            // One entity per message, and one save for the whole batch: a batch
            // of 50 messages is one round trip instead of fifty.
            if (batch.Logs?.Count > 0)
                _logsDb.Set<SYSWebLog>().AddRange(batch.Logs
                    .Where(x => x != null)
                    .Select(x => NewLog(x, context))
                    .OfType<SYSWebLog>());

            if (batch.Usage?.Count > 0)
                _logsDb.Set<SYSWebUsage>().AddRange(batch.Usage
                    .Where(x => x != null)
                    .Select(x => NewUsage(x, context))
                    .OfType<SYSWebUsage>());

            // No trace of the call itself: a batch of many rows must not add
            // a trace entry of its own.
            await _logsDb.SaveChangesAsync();
        }

        #endregion

        #region Helpers

        /// <summary>
        /// The shared identity and request facts of the current call. Built once per
        /// call, never once per message.
        /// </summary>
        private TelemetryContext Context()
        {
            var account = _accountContextService?.Get();
            var requestContext = _accountContextService?.GetRequestContext();

            // A proxy session records the real account and the proxied individual.
            var isProxy = account?.IsProxy ?? false;

            var remoteAddress = Utils.StripPort(requestContext?.RemoteHostAddress);

            return new TelemetryContext()
            {
                // 0.0.0.0 = unresolved.
                RemoteAddress = string.IsNullOrWhiteSpace(remoteAddress) ? "0.0.0.0"
                    : Truncate(remoteAddress, RemoteAddressMaxLength),

                UserAgent = Truncate(requestContext?.RemoteHostUserAgent, UserAgentMaxLength),

                CorrelationId = requestContext?.CorrelationId,

                AccountId = isProxy ? account?.NonProxyAccount?.Id : account?.Id,
                ProxyId = isProxy ? account?.IndividualId : null,

                // One time stamp for the batch: the offsets are computed from it.
                ReceivedAt = DateTime.UtcNow,
            };
        }

        /// <summary>
        /// Maps one log message to an entity; null if the message cannot be saved.
        /// </summary>
        private static SYSWebLog NewLog(WebLogModel model, TelemetryContext context)
        {
            // A log without a message is noise, and a frontend must not fill the
            // log database with it.
            if (string.IsNullOrEmpty(model.Message))
                return null;

            return new SYSWebLog()
            {
                Level = Truncate(string.IsNullOrWhiteSpace(model.Level) ? DefaultLevel : model.Level, LevelMaxLength),
                Message = model.Message,

                RemoteAddress = context.RemoteAddress,
                UserAgent = context.UserAgent,

                Time = EventTime(context.ReceivedAt, model.AgeMs),
                AccountId = context.AccountId,
                ProxyId = context.ProxyId,
                CorrelationId = model.CorrelationId ?? context.CorrelationId,
            };
        }

        /// <summary>
        /// Maps one usage entry to an entity; null if it names nothing.
        /// </summary>
        private static SYSWebUsage NewUsage(WebUsageModel model, TelemetryContext context)
        {
            // Without both component and method it is not a usage.
            if (string.IsNullOrEmpty(model.Component) || string.IsNullOrEmpty(model.Method))
                return null;

            return new SYSWebUsage()
            {
                Layer = model.Layer,
                Component = model.Component,
                Method = model.Method,
                Performance = model.Performance ?? string.Empty,
                Params = string.IsNullOrWhiteSpace(model.Params) ? null : model.Params,

                RemoteAddress = context.RemoteAddress,
                UserAgent = context.UserAgent,

                Time = EventTime(context.ReceivedAt, model.AgeMs),
                AccountId = context.AccountId,
                ProxyId = context.ProxyId,
                CorrelationId = model.CorrelationId ?? context.CorrelationId,
            };
        }

        /// <summary>
        /// When the event itself happened: the receive time less the age the device
        /// measured up to sending it. Local clocks differ, the age does not.
        /// </summary>
        private static DateTime EventTime(DateTime receivedAt, int ageMs)
        {
            if (ageMs <= 0)
                return receivedAt;

            var age = TimeSpan.FromMilliseconds(ageMs);

            // A device holding a message for long must not place it before anything
            // else in the table.
            return receivedAt - (age > MaxEventAge ? MaxEventAge : age);
        }

        private static string Truncate(string value, int maxLength)
        {
            if (value == null || value.Length <= maxLength)
                return value;

            return value.Substring(0, maxLength);
        }

        #endregion
    }
}
