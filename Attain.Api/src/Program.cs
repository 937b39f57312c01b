/*
 * Entry point that turns command-line switches into environment variables and host options, then
 * hands over to AttainCore with AttainCoreMainService. The variables are set before the builder is
 * created, so ASPNETCORE_ENVIRONMENT takes effect. AttainCore later reads the port and the PM2
 * flag back from them. The options callback fixes which features this program runs with.
 */
using Attain.Contract;
using Attain.Core;
using Attain.Core.Contract;
using Microsoft.AspNetCore.Builder;
using Environment = System.Environment;

namespace Attain.Api;

public class Program
{
    public Program()
    {
        
    }
    
    public static async Task Main(string[] args)
    {
        // Flags must match exactly. --environment= splits once, so a value containing '=' stays
        // whole. --pm2= and --port= take the piece after the first '='; Convert.ToBoolean throws
        // on anything but true or false, and Convert.ToInt32 throws on a non-number.
        var (excludeServices, excludeHosted, excludeWorkers, excludeStarters, environment, pm2, port) = (
            args.Any(a => a == "--exclude-services"),
            args.Any(a => a == "--exclude-hosted"),
            args.Any(a => a == "--exclude-workers"),
            args.Any(a => a == "--exclude-starters"),
            args.FirstOrDefault(a => a.StartsWith("--environment=")) is { } environmentArg ? environmentArg.Split('=', 2)[1] : null,
            args.FirstOrDefault(a => a.StartsWith("--pm2=")) is { } pm2Arg ? (bool?)Convert.ToBoolean(pm2Arg.Split('=')[1]) : null,
            args.FirstOrDefault(a => a.StartsWith("--port=")) is { } portArg ? Convert.ToInt32(portArg.Split('=')[1]) : (int?)null
        );
        
        if(environment is not null)    Environment.SetEnvironmentVariable(AttainEnvironment.CommandKey                 ?? "", environment);
        if(pm2.HasValue)               Environment.SetEnvironmentVariable(AttainEnvironment.CommandKey_PM2Check       ?? "", pm2.ToString());
        // An absent port is null, so the comparison is false; 0 or a negative port is skipped as
        // well.
        if(port > 0)                   Environment.SetEnvironmentVariable(AttainEnvironment.CommandKey_ExecutionPort  ?? "", port.ToString());
        // Example: "--port=5001 --pm2=true" is stored as "--port=5001|--pm2=true".
        if(args.Length > 0)            Environment.SetEnvironmentVariable(AttainEnvironment.CommandKeys_ExecutionArgs ?? "", string.Join("|", args));
        
        var app = new AttainCore<AttainCoreMainService>
        {
            SourceProvider = new AttainKestrelJsonConfigurationSource(true),
            Builder        = WebApplication.CreateBuilder(args),
            AcceptServices = options =>
            {
                // This leaves out the server-variables and CORS middlewares from the pipeline.
                options.ExceptMiddlewares();
                options.IncludeHttps();
                options.IncludeHttp2();
                options.IncludeHttp3();
                options.IncludeApis();
                options.IncludeDatabase();
                options.IncludeHangfire();
                options.IncludeForwardedHeaders();
                options.IncludeRequestLocalization();
                options.OnlyModule("storage", "cqrs", "communications");
                // Each --exclude-* flag turns its switch off; without the flag it stays on.
                options.Workers       = excludeWorkers == false;
                options.Hosted        = excludeHosted == false;
                options.Starters      = excludeStarters == false;
                options.IncludeSignalR();
                options.IncludeHttpLogging();
                // Only requests whose path contains or ends with "Generate_url" are logged.
                options.LogPathMatch("Generate_url");
                options.LogPathEndsWith("Generate_url");
                // The interceptor checks only that this list is non-empty, which keeps response
                // bodies in the log for matched paths.
                options.Responses.LogBodyMatch(">>>");
            }
        };

        await app.Run(args);
    }
}
