/*
 * Builds the web host from a set of switches and then runs it. A caller fills an AttainCoreOptions
 * through the AcceptServices callback. Run then swaps in the JSON settings source and binds the
 * "Attain" section to settings. After that it registers services, builds the app, runs the boot
 * work, sets up the request pipeline and serves. One options object steers both registration and
 * the pipeline, and the HTTP logging interceptor keeps a reference to it so it can filter paths on
 * every request. The order inside Run is fixed: settings are read only after the sources are
 * configured, and the boot work finishes before the pipeline is built and the host starts.
 */
using Attain.Api.Configuration;
using Attain.Api.Configuration.MemoryGuard;
using Attain.Contract;
using Attain.Core.Cache;
using Attain.Core.Contract.Cache;
using Attain.Module.Pm2;
using Hangfire;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.HttpLogging;
using Microsoft.AspNetCore.HttpOverrides;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Configuration.Json;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Hosting;
using StackExchange.Redis;

namespace Attain.Api;

/// <summary>
/// Names of the environment variables that the command line of the program is handed on through.
/// </summary>
public static class AttainEnvironment
{
    /// <summary>
    /// ASP.NET Core reads its environment name from ASPNETCORE_ENVIRONMENT, so Program sets it
    /// before WebApplication.CreateBuilder runs. AttainCore later reads ATTAIN_PORT and ATTAIN_PM2
    /// back with Environment.GetEnvironmentVariable.
    /// </summary>
    public static string? CommandKey => "ASPNETCORE_ENVIRONMENT";
    public static string? CommandKey_PM2Check => "ATTAIN_PM2";
    public static string? CommandKey_ExecutionPort => "ATTAIN_PORT";
    public static string? CommandKeys_ExecutionArgs => "ATTAIN_ARGS";
}

/// <summary>
/// Which parts of the host the start switches on; each member switches on only what its name says.
/// </summary>
public class AttainCoreOptions
{
    /// <summary>
    /// Middlewares, Workers, Hosted and Starters start on, and every other switch starts off. The
    /// last three have public setters so the caller can assign them straight from command-line
    /// flags.
    /// </summary>
    public bool Middlewares { get; private set; } = true;
    public bool Https { get; private set; }
    public bool Http2 { get; private set; }
    public bool Http3 { get; private set; }
    public bool Apis { get; private set; }
    public bool Database { get; private set; }
    public bool Hangfire { get; private set; }
    public bool ForwardedHeaders { get; private set; }
    public bool RequestLocalization { get; private set; }
    public bool SignalR { get; private set; }
    public bool HttpLogging { get; private set; }
    public bool Workers { get; set; } = true;
    public bool Hosted { get; set; } = true;
    public bool Starters { get; set; } = true;
    public List<string> Modules { get; } = new();
    /// <summary>
    /// AttainHttpLoggingInterceptor reads both lists on every request; while both are empty, no
    /// request is logged.
    /// </summary>
    public List<string> LogPathMatches { get; } = new();
    public List<string> LogPathEndings { get; } = new();
    public AttainCoreResponseOptions Responses { get; } = new();

    public void ExceptMiddlewares() => Middlewares = false;
    public void IncludeHttps() => Https = true;
    public void IncludeHttp2() => Http2 = true;
    public void IncludeHttp3() => Http3 = true;
    public void IncludeApis() => Apis = true;
    public void IncludeDatabase() => Database = true;
    public void IncludeHangfire() => Hangfire = true;
    public void IncludeForwardedHeaders() => ForwardedHeaders = true;
    public void IncludeRequestLocalization() => RequestLocalization = true;
    public void IncludeSignalR() => SignalR = true;
    public void IncludeHttpLogging() => HttpLogging = true;
    public void OnlyModule(params string[] names) => Modules.AddRange(names);
    public void LogPathMatch(string part) => LogPathMatches.Add(part);
    public void LogPathEndsWith(string ending) => LogPathEndings.Add(ending);
}

public class AttainCoreResponseOptions
{
    public List<string> LogBodyMatches { get; } = new();

    public void LogBodyMatch(string part) => LogBodyMatches.Add(part);
}

/// <summary>
/// Builds and runs the web application: settings, services, the request pipeline and the boot work.
/// </summary>
public class AttainCore<TMainService> where TMainService : class, IHostedService
{
    public JsonConfigurationSource? SourceProvider { get; init; }
    public required WebApplicationBuilder Builder { get; init; }
    public Action<AttainCoreOptions>? AcceptServices { get; init; }

    public async Task Run(string[] args)
    {
        var options = new AttainCoreOptions();
        // The callback may be null, in which case the host starts with the default switches.
        AcceptServices?.Invoke(options);

        ConfigureSources(args);
        // If the "Attain" section is missing, Get returns null and an empty AttainSettings is
        // used, so later registrations always receive an object.
        var settings = Builder.Configuration.GetSection("Attain").Get<AttainSettings>() ?? new AttainSettings();
        ConfigureServices(options, settings);

        WebApplication? app = null;
        // The Swagger setup captures app while it is still null; Build assigns it on the next
        // step, so the lambda must not run before then.
        if (options.Apis) Builder.Services.AddAttainSwaggerGen(() => app!);

        app = Builder.Build();
        app.UseAttainDependencies(app.Services);
        if (options.Database) app.CreateDbIfNotExists((services, logs) => { });
        // The boot work is awaited before the pipeline is configured and before RunAsync, so the
        // boot context and recurring jobs exist before any request is served.
        if (options.Starters) await RunStarters(app, options);
        ConfigurePipeline(app, options);

        await app.RunAsync();
    }

    private void ConfigureSources(string[] args)
    {
        if (SourceProvider != null)
        {
            var sources = Builder.Configuration.Sources;
            // Looks for the default appsettings.json source so it can be replaced in place;
            // keeping its position keeps the later sources, such as environment variables and the
            // command line, ranked above it.
            var index = sources.ToList().FindIndex(s => s is JsonConfigurationSource json && json.Path == "appsettings.json");
            // ??= keeps a path the caller already set and only fills in the default name.
            SourceProvider.Path ??= "appsettings.json";
            SourceProvider.Optional = true;
            SourceProvider.ReloadOnChange = true;
            // If no default source exists, inserting at index 0 gives the new source the lowest
            // precedence, so every other source overrides it.
            if (index >= 0) sources[index] = SourceProvider;
            else sources.Insert(0, SourceProvider);
        }

        var port = Environment.GetEnvironmentVariable(AttainEnvironment.CommandKey_ExecutionPort ?? "");
        // Example: ATTAIN_PORT "5001" passes 5001; an unset or non-numeric value passes null and
        // leaves the port to ConfigureWebApplication.
        Builder.ConfigureWebApplication(args, int.TryParse(port, out var p) ? p : null);
    }

    private void ConfigureServices(AttainCoreOptions options, AttainSettings settings)
    {
        var services = Builder.Services;
        // Development would check every registration at build and each scope at run time, which Production
        // does not: several services are resolved only where they are used; both environments start alike.
        Builder.Host.UseDefaultServiceProvider(o => { o.ValidateScopes = false; o.ValidateOnBuild = false; });
        services.AddSingleton(settings);
        services.AddSingleton<IHostApplicationBuilder>(Builder);
        services.AddMemoryCache();
        services.AddHttpContextAccessor();
        services.AddHttpClient();
        if (options.Database) Builder.AutoRegisterStorageContexts();
        Builder.AutoDiscoverDependencies();
        // The multiplexer is created by a factory, so it connects when it is first resolved. A
        // non-numeric Port makes int.Parse throw at that point, not at start.
        if (settings.Redis is { } redis)
            services.AddSingleton<IConnectionMultiplexer>(_ => ConnectionMultiplexer.Connect(new ConfigurationOptions
            {
                EndPoints = { { redis.Host, int.Parse(redis.Port) } },
                User = redis.Username,
                Password = redis.Password,
                SyncTimeout = redis.TimeoutMs,
            }));
        else
        {
            // This runs after AutoDiscoverDependencies, so any discovered IRemoteCache
            // registrations are dropped and the interface is forwarded to the RemoteMemoryCache
            // registration instead.
            services.RemoveAll<IRemoteCache>();
            services.AddSingleton<IRemoteCache>(sp => sp.GetRequiredService<RemoteMemoryCache>());
        }
        services.AddAttainLogging(settings.Logging);
        services.AddSingleton<IJwtKeyProvider, JwtKeyProvider>();
        services.AddAttainAuth(settings);

        if (options.Http2 || options.Http3)
        {
            // Turning on HTTP/3 also gives HTTP/1 and HTTP/2, and HTTP/2 alone gives HTTP/1 and
            // HTTP/2. These protocols become the default for every Kestrel endpoint.
            var protocols = options.Http3 ? HttpProtocols.Http1AndHttp2AndHttp3 : HttpProtocols.Http1AndHttp2;
            Builder.WebHost.ConfigureKestrel(k => k.ConfigureEndpointDefaults(l => l.Protocols = protocols));
        }
        if (options.ForwardedHeaders)
            services.Configure<ForwardedHeadersOptions>(o => o.ForwardedHeaders = Microsoft.AspNetCore.HttpOverrides.ForwardedHeaders.All);
        if (options.RequestLocalization) services.AddLocalization();
        if (options.SignalR) services.AddSignalR();
        if (options.HttpLogging)
        {
            // The response body is asked for here for every request; the interceptor narrows it
            // per request.
            services.AddHttpLogging(o => o.LoggingFields = HttpLoggingFields.RequestPropertiesAndHeaders | HttpLoggingFields.ResponsePropertiesAndHeaders | HttpLoggingFields.ResponseBody);
            // The interceptor gets the same options instance, so the path and body lists filled by
            // the callback are the ones it checks.
            services.AddSingleton<IHttpLoggingInterceptor>(new AttainHttpLoggingInterceptor(options));
        }
        if (options.Apis)
        {
            services.AddAttainControllers().AddNewtonsoftJson();
            services.AddAttainApiVersioning();
        }
        if (options.Hangfire)
        {
            // Jobs are kept in memory only, so queued and recurring jobs do not survive a restart.
            services.AddHangfire(c => c.UseInMemoryStorage());
            services.AddAttainFastQueues();
            // The Hangfire log writer (Attain:Logging:Mode Hangfire) queues its entries on "usagelogs".
            if (options.Workers) services.AddHangfireServer(o => o.Queues = new[] { "default", "usagelogs" });
        }
        if (options.Hosted)
        {
            services.AddAttainMemoryGuard(settings);
            // PM2 metrics are added only when ATTAIN_PM2 parses as true, for example "True" or
            // "true"; an unset or unparsable value skips them.
            if (bool.TryParse(Environment.GetEnvironmentVariable(AttainEnvironment.CommandKey_PM2Check ?? ""), out var pm2) && pm2)
                services.AddPm2MetadataAndMetrics();
        }
        else services.AddSingleton<RequestActivityTracker>();
        // The main hosted service is registered only together with the boot work, so a run without
        // starters also logs no start or stop lines.
        if (options.Starters) services.AddHostedService<TMainService>();
    }

    /// <summary>
    /// The boot work, in a scope of its own that the resolver of the rest of the program doesn't see:
    /// the application context of the administrator, and the recurring jobs.
    /// </summary>
    private Task RunStarters(WebApplication app, AttainCoreOptions options) => Task.Run(() =>
    {
        // The scope lasts only for this lambda, and the services that the boot work resolves
        // through Sfx come from it.
        using var scope = app.Services.CreateScope();
        // This must come before UseAttainBootContext, because that method resolves its services
        // through Sfx.
        Sfx.SetResolver(scope.ServiceProvider);
        if (options.Database) app.UseAttainBootContext();
        if (options.Hangfire) app.ScheduleRecurringJobs(Builder.Services);
    });

    private static void ConfigurePipeline(WebApplication app, AttainCoreOptions options)
    {
        // Forwarded headers are applied first so that logging and HTTPS redirection see the
        // client's scheme and address, not the proxy's.
        if (options.ForwardedHeaders) app.UseForwardedHeaders();
        if (options.HttpLogging) app.UseHttpLogging();
        if (options.Https) app.UseHttpsRedirection();
        if (options.Middlewares)
        {
            app.UseMiddleware<AttainServerVariablesMiddleware>();
            app.UseMiddleware<AttainCorsMiddleware>();
        }
        if (options.RequestLocalization) app.UseRequestLocalization();
        // Routing comes before authentication and authorization so they can read the endpoint's
        // metadata; authorization needs the user that authentication sets.
        app.UseRouting();
        app.UseAuthentication();
        app.UseAuthorization();
        app.UseAttainRequestActivity();
        if (options.Apis)
        {
            app.UseSwagger();
            app.UseAttainSwaggerUI(() => app.Services);
        }
        if (options.Hangfire)
            app.UseHangfireDashboard("/hangfire", new DashboardOptions { Authorization = new[] { new AttainDashboardAuthorizationFilter() } });
        // web sockets and the Teams chat sockets (/ws/messaging/teams, the Teams/Chat route) on the messaging paths only:
        // the sockets middleware resolves the Teams chat service for each request it sees
        if (options.Apis) app.UseWhen(c => c.Request.Path.StartsWithSegments("/ws/messaging") || c.Request.Path.StartsWithSegments("/api/messaging"), teams => Attain.Module.Messaging.Web.TeamsWebSocketExtensions.UseTeamsChatWebSockets(teams));
        // Controllers are mapped last, after every middleware above has been added.
        if (options.Apis) app.MapControllers();
    }
}

/// <summary>
/// Logs only the requests whose path contains or ends with one of the configured strings, and their
/// response bodies only when one of the body matches is set.
/// </summary>
public class AttainHttpLoggingInterceptor : IHttpLoggingInterceptor
{
    private readonly AttainCoreOptions _options;

    public AttainHttpLoggingInterceptor(AttainCoreOptions options) => _options = options;

    public ValueTask OnRequestAsync(HttpLoggingInterceptorContext logging)
    {
        var path = logging.HttpContext.Request.Path.Value ?? "";
        // Example: "/api/x/Generate_url" contains a configured string and is logged, and its
        // response body is removed while LogBodyMatches is empty; "/api/other" gets None and is
        // not logged at all. string.Contains and EndsWith are case-sensitive here.
        if (!_options.LogPathMatches.Any(path.Contains) && !_options.LogPathEndings.Any(path.EndsWith))
            logging.LoggingFields = HttpLoggingFields.None;
        else if (_options.Responses.LogBodyMatches.Count == 0)
            logging.LoggingFields &= ~HttpLoggingFields.ResponseBody;
        return ValueTask.CompletedTask;
    }

    /// <summary>
    /// Nothing more is filtered when the response is written.
    /// </summary>
    public ValueTask OnResponseAsync(HttpLoggingInterceptorContext logging) => ValueTask.CompletedTask;
}

/// <summary>
/// The hosted service of the start: logs when the program has started and stops.
/// </summary>
public class AttainCoreMainService : IHostedService
{
    private readonly IHostEnvironment _environment;

    public AttainCoreMainService(IHostEnvironment environment) => _environment = environment;

    public Task StartAsync(CancellationToken cancellationToken)
    {
        WriteConsole.Info($"Attain started ({_environment.EnvironmentName}).");
        return Task.CompletedTask;
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        WriteConsole.Info("Attain stopping.");
        return Task.CompletedTask;
    }
}
