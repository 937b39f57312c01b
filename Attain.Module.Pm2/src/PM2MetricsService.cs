/*
 * Hosted service that writes one metadata snapshot at startup and then process and GC metrics
 * every five seconds. Each snapshot goes to the shared IAttainCache under a fixed key and is also
 * written as indented JSON to a file in the working directory. StartAsync awaits WriteMetadata
 * before the base class launches ExecuteAsync, so metadata is written before the first metrics
 * tick. One Process object from the constructor is reused and refreshed on every tick, and it is
 * released in Dispose. Write errors are logged and never stop the host or the loop.
 */
using System.Diagnostics;
using System.Reflection;
using System.Text.Json;
using Attain.Core.Contract.Cache;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

using TimeSpan = System.TimeSpan;

namespace Attain.Module.Pm2;

public class PM2MetricsService : BackgroundService
{
    private readonly IAttainCache _cache;
    private readonly ILogger<PM2MetricsService> _logger;
    private readonly IConfiguration _configuration;
    /// <summary>
    /// Process caches its property values until Refresh is called, which is why WriteMetricsToFile
    /// refreshes it before reading.
    /// </summary>
    private readonly Process _currentProcess;
    private readonly string _metricsFilePath;
    private readonly string _metadataFilePath;
    private readonly Assembly _assembly;

    public PM2MetricsService(
        ILogger<PM2MetricsService> logger,
        IConfiguration configuration,
        IAttainCache cache)
    {
        _logger = logger;
        _configuration = configuration;
        _cache = cache;
        _currentProcess = Process.GetCurrentProcess();
        // Returns the assembly holding this class, not necessarily the host's entry assembly, so
        // version, name and build date describe it.
        _assembly = Assembly.GetExecutingAssembly();

        // Both paths are fixed from the working directory at construction and do not follow later
        // directory changes.
        var currentDir = Directory.GetCurrentDirectory();
        _metricsFilePath = Path.Combine(currentDir, "pm2-metrics.json");
        _metadataFilePath = Path.Combine(currentDir, "pm2-metadata.json");
    }

    /// <summary>
    /// WriteMetadata catches its own exceptions, so a failure there cannot block host startup.
    /// </summary>
    public override async Task StartAsync(CancellationToken cancellationToken)
    {
        await WriteMetadata();
        await base.StartAsync(cancellationToken);
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        // The delay sits outside the try, so cancellation during the wait ends the method instead
        // of being logged as an error.
        while (!stoppingToken.IsCancellationRequested)
        {
            try
            {
                await WriteMetricsToFile();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error writing metrics");
            }

            // Update every 5 seconds
            await Task.Delay(5000, stoppingToken);
        }
    }

    private async Task WriteMetadata()
    {
        try
        {
            var version = _assembly.GetName().Version?.ToString() ?? "1.0.0.0";
            // Configuration wins, then the assembly name, then the literal.
            var appName = _configuration["ApplicationName"] ?? _assembly.GetName().Name ?? "Foobar.Api";
            var namespace_ = _configuration["ApplicationNamespace"] ?? GetApplicationNamespace();
            var environment = _configuration["ASPNETCORE_ENVIRONMENT"] ?? "Production";
            var buildDate = GetBuildDate();
            var machineName = Environment.MachineName;
            var processId = _currentProcess.Id;

            // Anonymous type property names become the JSON keys exactly as written; startTime is
            // when this method ran, not when the process started.
            var metadata = new
            {
                applicationName = appName,
                applicationNamespace = namespace_,
                version = version,
                environment = environment,
                buildDate = buildDate,
                machineName = machineName,
                processId = processId,
                startTime = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss UTC"),
                dotnetVersion = Environment.Version.ToString(),
                runtimeVersion = System.Runtime.InteropServices.RuntimeInformation.FrameworkDescription
            };

            // Store in cache with a key
            var cacheKey = "pm2_metadata";
            // The key is evicted first and then read through Get with a factory returning this
            // snapshot; metrics use the same pair under pm2_metrics.
            _cache.Evict(cacheKey);
            _cache.Get(cacheKey, () => metadata);

            // Also keep file export for PM2 compatibility
            var json = JsonSerializer.Serialize(metadata, new JsonSerializerOptions { WriteIndented = true });
            await File.WriteAllTextAsync(_metadataFilePath, json);
            _logger.LogInformation("PM2 metadata written: {AppName} v{Version} ({Namespace})",
                appName, version, namespace_);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error writing metadata");
        }
    }

    private async Task WriteMetricsToFile()
    {
        // Without this, memory, thread and handle counts would repeat their first-read values on
        // every tick.
        _currentProcess.Refresh();

        // Integer division truncates, e.g. 157,286,400 bytes / 1,048,576 gives 150, and anything
        // under 1,048,576 gives 0.
        var workingSet = _currentProcess.WorkingSet64 / (1024 * 1024); // MB
        var privateMemory = _currentProcess.PrivateMemorySize64 / (1024 * 1024); // MB
        // Passing false avoids forcing a collection, so the value is cheap but approximate.
        var gcMemory = GC.GetTotalMemory(false) / (1024 * 1024); // MB

        var activeConnections = GetActiveConnectionsCount();
        var requestsPerMinute = GetRequestsPerMinute();
        var errorRate = GetErrorRate();
        var cacheHitRate = GetCacheHitRate();

        // Collection counts are cumulative since process start, and uptime is fractional minutes
        // since the process started.
        var metrics = new
        {
            timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
            memoryUsageMB = workingSet,
            privateMemoryMB = privateMemory,
            gcMemoryMB = gcMemory,
            threadCount = _currentProcess.Threads.Count,
            handleCount = _currentProcess.HandleCount,
            gcCollections = GC.CollectionCount(0),
            gen1Collections = GC.CollectionCount(1),
            gen2Collections = GC.CollectionCount(2),
            activeConnections = activeConnections,
            requestsPerMinute = requestsPerMinute,
            errorRate = errorRate,
            cacheHitRate = cacheHitRate,
            uptimeMinutes = (DateTime.UtcNow - _currentProcess.StartTime.ToUniversalTime()).TotalMinutes
        };

        // Store in cache with a key
        var cacheKey = "pm2_metrics";
        _cache.Evict(cacheKey);
        _cache.Get(cacheKey, () => metrics);

        // Also keep file export for PM2 compatibility
        var json = JsonSerializer.Serialize(metrics, new JsonSerializerOptions { WriteIndented = true });
        // Overwrites the file each tick; exceptions here propagate to ExecuteAsync, which logs
        // them and keeps looping.
        await File.WriteAllTextAsync(_metricsFilePath, json);
    }

    private string GetApplicationNamespace()
    {
        // Extract namespace from current directory name or assembly name
        var currentDir = Directory.GetCurrentDirectory();
        // Takes the last path segment, e.g. /srv/My.Service gives My.Service; /srv/app has no dot
        // and falls back; a root directory gives an empty name and also falls back.
        var dirName = Path.GetFileName(currentDir);

        // Check if it contains a dot (typical namespace format)
        if (dirName.Contains('.'))
        {
            return dirName;
        }

        // Fallback to assembly name
        return _assembly.GetName().Name ?? "Default";
    }

    private string GetBuildDate()
    {
        try
        {
            // The file's last write time is local time, while the fallback is current UTC time;
            // any exception here selects the fallback.
            var fileInfo = new FileInfo(_assembly.Location);
            return fileInfo.LastWriteTime.ToString("yyyy-MM-dd HH:mm:ss");
        }
        catch
        {
            return DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
        }
    }

    private int GetActiveConnectionsCount()
    {
        return 0;
    }

    private double GetRequestsPerMinute()
    {
        return 0;
    }

    private double GetErrorRate()
    {
        return 0;
    }

    private double GetCacheHitRate()
    {
        return 0;
    }

    public override void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// base.Dispose cancels the token given to ExecuteAsync, which ends the loop at its next delay.
    /// </summary>
    protected void Dispose(bool disposing)
    {
        if (disposing)
        {
            _currentProcess?.Dispose();
        }
        base.Dispose();
    }
}
