/*
 * Builds a CSV of active SCIM users from the database and hands it to the core ETL service, then
 * raises a users-provisioned event and passes it to the rules engine. Provision blocks on
 * ProvisionAsync, and the core services and database context are only resolved through their Lazy
 * wrappers when first used. Each step is logged through LogInfo to both the injected log and the
 * flat file named by FlatLogFile. Failures are reported and logged rather than thrown.
 */
using Attain.Core.Contract;
using Attain.Core.Contract.Csv;
using Attain.Core.Logging;
using Attain.Contract.Enums;
using Attain.Contract.Logging;
using Attain.Contract.Providers.Provisioning;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Extensions.DependencyInjection;
using Attain.Module.Scim.Storage.Entities;
using Attain.Module.Scim.Storage;

namespace Attain.Module.Scim.Core
{
    [Export(typeof(IUserProvisioningProvider))]
    public class CsvFromScimProvisioningProvider : IUserProvisioningProvider
    {
        readonly ILog Log;
        protected ICoreServices CS => _csFactory.Value;
        /// <summary>
        /// Resolved only when CS is first read, so building the provider does not create the core
        /// services.
        /// </summary>
        readonly Lazy<ICoreServices> _csFactory;
        private ScimDbContext Db => _lazyDb.Value;
        private readonly Lazy<ScimDbContext> _lazyDb;
        public string Type { get; } = "SCIM";
        /// <summary>
        /// Each LogInfo call appends its message to this file, so it needs to be set before a run.
        /// </summary>
        public string FlatLogFile { get; set; } = string.Empty;
        public CsvFromScimProvisioningProvider(ILog log, Lazy<ICoreServices> csFactory, Lazy<ScimDbContext> lazyDb)
        {
            Log = log;
            _csFactory = csFactory;
            _lazyDb = lazyDb;
        }

        public void Provision()
        {
            // Blocks until the async run ends; ProvisionAsync catches its own failures, so ETL,
            // event and rules errors do not reach the caller.
            ProvisionAsync().GetAwaiter().GetResult();
        }

        public async System.Threading.Tasks.Task ProvisionAsync()
        {
            // Column order must match the array built in csvrow: UserName fills both EMAIL_ADDRESS
            // and LOGIN, Identifier goes to ASSOCIATE_ID, and Visible is always 1.
            string[] csvheaders =
            {
            "EMAIL_ADDRESS",
            "LOGIN",
            "FIRST_NAME",
            "LAST_NAME",
            "DISPLAY_NAME",
            "ASSOCIATE_ID",
            "MANAGER_ID",
            "Visible"
        };
        
            Func<EXTScimUser, string[]> csvrow = x =>
            {
                // Inactive users map to null and are dropped by the Where below.
                if (x.Active == false)
                    return null;
                else
                {
                    return new string[]
                    {
                      x.UserName ?? "",
                      x.UserName ?? "",
                      x.GivenName ?? "",
                      x.FamilyName ?? "",
                      x.DisplayName ?? "",
                      x.Identifier ?? "",
                      x.Manager ?? "",
                      "1",
                    };
                }
            };
            // ToList loads every user row before the projection, so the Active filter runs in
            // memory.
            var csvrows = Db.Set<EXTScimUser>().ToList().Select(x => csvrow(x)).Where(x => x != null).ToArray();

            string csvtext = CsvWriter.WriteToText(csvheaders, csvrows, ',');
            // With no active users the bytes stay null, and the whole ETL block is skipped without
            // any log entry.
            byte[] csvbytes = csvrows.Length < 1 ? null : Encoding.UTF8.GetBytes(csvtext);
            if (csvbytes != null)
            {
                try
                {
                    LogInfo(FlatLogFile, "RALDEDEX processing started.");
                    // The file name carries the current UTC day in yyyyMMdd form.
                    int processID = await CS.Etl.PerformETLAsync(csvbytes, "SCIMGenerated" + DateTime.UtcNow.ToString("yyyyMMdd") + ".csv", ExtractSource.DataProvider);
                    // A process ID of 0 ends the run here, so no event is raised and the rules
                    // engine is not called.
                    if (processID == 0)
                    {
                        LogInfo(FlatLogFile, $"RALDEDEX processing ID {processID} didn't finish because RALDEDEX is disabled.");
                        return;
                    }
                    LogInfo(FlatLogFile, $"RALDEDEX processing ID {processID} complete.");
                    int? eventId = await CS.Events.UsersProvisionedAsync(processID);
                    LogInfo(FlatLogFile, $"Generated event Id {eventId}.");
                    await CS.Rules.CheckEventAsync(eventId, null);
                    LogInfo(FlatLogFile, $"Passed event {eventId} to Rules engine.");
                }
                catch (Exception ex)
                {
                    // A failure while sending the alert is swallowed so the original exception is
                    // still logged below.
                    try 
                    { 
                        await CS.Notifications.SendErrorAlertAsync(ex); 
                    } 
                    catch 
                    {
                    }
                    LogInfo(FlatLogFile, $"Error during RALDEDEX processing: '{ex.Message}', type: '{ex.GetType()}', Stack Trace: {ex.StackTrace}");
                    Exception iex = ex.InnerException;
                    // Walks the InnerException chain so each nested cause is written to both logs.
                    while (iex != null)
                    {
                        LogInfo(FlatLogFile, $"Inner exception: '{iex.Message}', type: '{iex.GetType()}', Stack Trace: {iex.StackTrace}");
                        iex = iex.InnerException;
                    }
                }
            }
        }
        void LogInfo(string filename, string message)
        {
            Log.Info("[Job] " + message);
            FlatFileWriter.Append(filename, message);
        }
    }
}
