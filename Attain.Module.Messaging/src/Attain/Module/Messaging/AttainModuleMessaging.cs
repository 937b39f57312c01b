/*
 * Registers a typed HttpClient for TeamsChatApiHelper when the module's services are configured
 * through its IModule export.
 */
using Attain.Contract.Configuration;
using Attain.Module.Messaging.Core;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Module.Messaging;

[Export(typeof(IModule))]
public class AttainModuleMessaging : IModule
{
    public void Configure(IModuleServiceCollection services)
    {
        services.AddHttpClient<TeamsChatApiHelper>();
    }
}
