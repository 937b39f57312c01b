/*
 * Registers the hub module's services: the hub object service, the action target handler factory,
 * a scoped HubDbContext whose options come from its own OnConfiguring because no options action is
 * passed, and the action target handlers.
 */
using Attain.Contract.Configuration;
using Attain.Module.Hub.Configuration;
using Attain.Module.Hub.Core.ActionTargets;
using Attain.Module.Hub.Core.Services;
using Attain.Module.Hub.Storage;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Module.Hub;

[Export(typeof(IModule))]
public class AttainModuleHub : IModule
{
    public void Configure(IModuleServiceCollection services)
    {
        services.AddScoped<IHubObjectService, HubObjectService>();
        services.AddScoped<HubActionTargetHandlerFactory>();

        // DB Context
        services.AddDbContext<HubDbContext>((Action<DbContextOptionsBuilder>?)null, ServiceLifetime.Scoped, ServiceLifetime.Scoped);

        // Action Target Handlers
        services.AddScoped<IHubActionTargetHandler, CORAchHubActionTargetHandler>();
        // Both handlers are registered under IHubActionTargetHandler, so a request for all
        // implementations of that interface yields CORAch and CORNote together.
        services.AddScoped<IHubActionTargetHandler, CORNoteHubActionTargetHandler>();
    }
}
