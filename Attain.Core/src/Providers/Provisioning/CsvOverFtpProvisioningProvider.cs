/*
 * Runs one provisioning pass: download the latest user file through IUsersFileProvider, feed its
 * bytes to the ETL, then raise a users-provisioned event and hand it to the rules engine. Fetch
 * and processing failures are caught, alerted and logged rather than rethrown, so callers of
 * Provision or ProvisionAsync see a normal completion either way. Every progress message goes both
 * to the injected log and to the flat file named by FlatLogFile.
 */
using Attain.Contract;
using Attain.Contract.Logging;
using Attain.Contract.Providers;
using Attain.Contract.Providers.Provisioning;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Attain.Core.Providers.Provisioning;

[Export(typeof(IUserProvisioningProvider))]
public class CsvOverFtpProvisioningProvider : IUserProvisioningProvider
{
    private readonly ExportFactory<IUtilityServices> _utilityServices;
    private readonly ExportFactory<ILog> _logService;
    private readonly IUsersFileProvider _usersFileProvider;
    protected IUtilityServices Utility => _utilityServices.Value;
    protected ILog Log => _logService.Value;

    public CsvOverFtpProvisioningProvider(
        ILog log,
        CoreDependencies coreDependencies,
        IUsersFileProvider usersFileProvider)
    {
        _utilityServices = coreDependencies.UtilityServices;
        _logService = coreDependencies.AsyncLogFactory;
        _usersFileProvider = usersFileProvider;
    }

    /// <summary>
    /// While this is empty, FlatFileWriter.Append ignores the blank name, so messages reach only
    /// the injected log.
    /// </summary>
    public string FlatLogFile { get; set; } = string.Empty;
    public string Type => "FTP";

    public void Provision()
    {
        ProvisionInternalAsync().GetAwaiter().GetResult();
    }

    public async Task ProvisionAsync()
    {
        await ProvisionInternalAsync();
    }

    [LogBefore("Provision users from FTP CSV file")]
    private async Task ProvisionInternalAsync()
    {
        KeyValuePair<string, byte[]>? file = null;

        try
        {
            LogInfo(FlatLogFile, "Fetching file from FTP...");
            file = _usersFileProvider.DownloadLatestFile();

            if (file != null && file.HasValue)
            {
                LogInfo(FlatLogFile, $"Filename: {file.Value.Key}, ContentLength: {file.Value.Value?.Length}");
            }
            else
            {
                try
                {
                    // Sending the alert is wrapped so that a failing alert channel cannot skip the
                    // log line that follows.
                    Utility.Communication.SendErrorAlert(
                        new Exception("No file found to fetch (" + _usersFileProvider.TimeZoneDateToString() + ")"));
                }
                catch { }
                LogInfo(FlatLogFile, "No file found to fetch (" + _usersFileProvider.TimeZoneDateToString() + ").");
            }
        }
        catch (Exception readError)
        {
            try
            {
                Utility.Communication.SendErrorAlert(readError);
            }
            catch { }
            LogInfo(FlatLogFile, "##### FTP FILE FETCH FAILURE. REASON: '" + readError.Message + "'");
        }

        // This is reached even after a fetch failure; file is then still null and processing is
        // skipped.
        if (file != null && file.HasValue)
        {
            try
            {
                LogInfo(FlatLogFile, "RALDEDEX processing started.");

                var id = await Utility.Etl.PerformETLAsync(file.Value.Value, file.Value.Key, Attain.Contract.Enums.ExtractSource.FTP);
                // An id of 0 means processing did not run, so no event is raised and the pass ends
                // here.
                if (id == 0)
                {
                    LogInfo(FlatLogFile, $"RALDEDEX processing ID {id} didn't finish becuase RALDEDEX is disabled.");
                    return;
                }

                LogInfo(FlatLogFile, $"RALDEDEX processing ID {id} complete.");

                // The event id may be null; it is logged and passed to the rules check as is.
                int? eventId = await Utility.Events.UsersProvisionedAsync(id);
                LogInfo(FlatLogFile, $"Generated event Id {eventId}.");

                await Utility.Rules.CheckEventAsync(eventId);
                LogInfo(FlatLogFile, $"Passed event {eventId} to Rules engine.");
            }
            catch (Exception raldedexError)
            {
                try
                {
                    Utility.Communication.SendErrorAlert(raldedexError);
                }
                catch { }
                LogInfo(FlatLogFile, $"Error during RALDEDEX proecssing: '{raldedexError.Message}', type: '{raldedexError.GetType()}', Stack Trace: {raldedexError.StackTrace}");

                var innerError = raldedexError.InnerException;

                // Walks the whole InnerException chain, logging one line per level, outermost
                // first, after the top-level error.
                while (innerError != null)
                {
                    LogInfo(FlatLogFile, $"Inner exception: '{innerError.Message}', type: '{innerError.GetType()}', Stack Trace: {innerError.StackTrace}");
                    innerError = innerError.InnerException;
                }
            }
        }
    }

    private void LogInfo(string filename, string message)
    {
        // The "[Job] " prefix goes only to the injected log; the flat file gets the bare message.
        Log.Info("[Job] " + message);
        Logging.FlatFileWriter.Append(filename, message);
    }
}
