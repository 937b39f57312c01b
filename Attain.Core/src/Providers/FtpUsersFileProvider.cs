/*
 * Reads a user file from an FTPS server whose address, port, credentials, file-name pattern and an
 * optional flag all come from one semicolon-separated setting. Listing fetches the raw directory
 * text and extracts names with the configured pattern. The latest-file path builds yesterday's UTC
 * date stamp, picks the first listed name containing it and downloads that file as text. Each
 * async method has a blocking twin that waits on it synchronously.
 */
using Attain.Contract;
using Attain.Contract.Logging;
using Attain.Contract.Providers;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Attain.Core.Providers;

[Export(typeof(IUsersFileProvider))]
public class FtpUsersFileProvider : IUsersFileProvider
{
    private readonly ILog _hostLogService;
    /// <summary>
    /// Every property read on this manager goes back through Sfx.Resolve and splits the connection
    /// string again; nothing is cached in this class.
    /// </summary>
    private readonly ScheduleConfigManager SchedulerConfigManager;

    public FtpUsersFileProvider(ILog hostLogService)
    {
        _hostLogService = hostLogService;
        SchedulerConfigManager = new ScheduleConfigManager();
    }

    private FtpWebRequest CreateRequest(string? path = null)
    {
        var ftpServer = SchedulerConfigManager.FtpServer;
        var ftpPort = SchedulerConfigManager.FtpPort;
        // With no path the request targets the server root, which the directory listing uses; a
        // file name passed in is resolved relative to this root.
        var baseUri = new Uri($"ftp://{ftpServer}:{ftpPort}/");

        if (!string.IsNullOrEmpty(path))
        {
            baseUri = new Uri(baseUri, path);
        }

        var request = (FtpWebRequest)WebRequest.Create(baseUri);
        request.Credentials = new NetworkCredential(SchedulerConfigManager.FtpUser, SchedulerConfigManager.FtpPass);
        request.EnableSsl = true;

        if (SchedulerConfigManager.IgnoreSslErrors)
        {
            var ftpHost = baseUri.Host;
            ServicePointManager.ServerCertificateValidationCallback = (sender, _, _, errors) =>
                errors == SslPolicyErrors.None ||
                (sender is SslStream ssl &&
                 string.Equals(ssl.TargetHostName, ftpHost, StringComparison.OrdinalIgnoreCase));
        }

        return request;
    }

    public string[] ListDirectoryContent()
    {
        return ListDirectoryContentAsync().GetAwaiter().GetResult();
    }

    [LogBefore("List FTP directory content")]
    public async Task<string[]> ListDirectoryContentAsync()
    {
        var request = CreateRequest();
        request.Method = WebRequestMethods.Ftp.ListDirectoryDetails;

        using var response = (FtpWebResponse)await request.GetResponseAsync();
        using var responseStream = response.GetResponseStream();
        using var reader = new StreamReader(responseStream, Encoding.UTF8);
        var listing = await reader.ReadToEndAsync();

        // The mask is matched against the whole listing text, not line by line. Every match is
        // lowercased and sorted descending, so names carrying a yyyyMMdd stamp come out newest
        // first.
        return Regex.Matches(listing, SchedulerConfigManager.FtpFileMask, RegexOptions.IgnoreCase | RegexOptions.Compiled)
            .Cast<Match>()
            .Select(m => m.Value.ToLower())
            .OrderByDescending(fn => fn)
            .ToArray();
    }

    public string DownloadFileContent(string fileName)
    {
        return DownloadFileContentAsync(fileName).GetAwaiter().GetResult();
    }

    [LogBefore("Download FTP file content")]
    public async Task<string> DownloadFileContentAsync(string fileName)
    {
        var request = CreateRequest(fileName);
        request.Method = WebRequestMethods.Ftp.DownloadFile;

        using var response = (FtpWebResponse)await request.GetResponseAsync();
        using var responseStream = response.GetResponseStream();
        using var reader = new StreamReader(responseStream, Encoding.UTF8);

        return await reader.ReadToEndAsync();
    }

    public KeyValuePair<string, byte[]>? DownloadLatestFile()
    {
        return DownloadLatestFileAsync().GetAwaiter().GetResult();
    }

    [LogBefore("Download latest FTP file")]
    public async Task<KeyValuePair<string, byte[]>?> DownloadLatestFileAsync()
    {
        var date = TimeZoneDateToString();
        var files = await ListDirectoryContentAsync();
        // Because the list is sorted descending, this takes the highest-sorting name containing
        // yesterday's stamp; with no match the method returns null instead of throwing.
        var filename = files.FirstOrDefault(f => f.Contains(date));

        if (string.IsNullOrEmpty(filename))
        {
            return null;
        }

        var content = await DownloadFileContentAsync(filename);
        // The file is decoded as UTF-8 text, then re-encoded to UTF-8 bytes for the caller.
        return new KeyValuePair<string, byte[]>(filename, Encoding.UTF8.GetBytes(content));
    }

    public string TimeZoneDateToString()
    {
        var utcTimezoneInfo = TimeZoneInfo.FindSystemTimeZoneById("UTC");
        var utcDateTime = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, utcTimezoneInfo);
        // Always the previous calendar day in UTC as yyyyMMdd: a run at any hour of day N yields
        // day N−1's stamp. Converting from UTC into the "UTC" zone leaves the time unchanged.
        return utcDateTime.Date
            .AddDays(-1)
            .ToString("yyyyMMdd");
    }

    public class ScheduleConfigManager
    {
        private AttainSettings AttainSettings =>
            Sfx.Resolve<IAttainSettingsProvider>().Get() ??
            throw new InvalidOperationException("Error getting SharePoint settings.");

        private string ConnectionString => AttainSettings.AutoUserAdminFtpConnectionString;
        /// <summary>
        /// Fields by position are 0 server, 1 port, 2 user, 3 password and 4 file-mask regex. If
        /// the string has fewer parts, reading a missing one throws IndexOutOfRangeException.
        /// </summary>
        public string FtpServer => ConnectionString.Split(';')[0];
        public string FtpPort => ConnectionString.Split(';')[1];
        public string FtpUser => ConnectionString.Split(';')[2];
        public string FtpPass => ConnectionString.Split(';')[3];
        public string FtpFileMask => ConnectionString.Split(';')[4];

        // Optional 6th fragment. Opt-in flag to skip FTPS certificate validation for servers
        // with self-signed or expired certs.
        public bool IgnoreSslErrors
        {
            get
            {
                var parts = ConnectionString.Split(';');
                // Only a sixth part equal to "IgnoreSslErrors", ignoring case and surrounding
                // spaces, turns this on; any other value, or no sixth part, leaves it off.
                return parts.Length > 5 && parts[5].Trim().Equals("IgnoreSslErrors", StringComparison.OrdinalIgnoreCase);
            }
        }
    }
}
