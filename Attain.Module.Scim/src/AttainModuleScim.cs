using Attain.Module.Scim.Storage;
using Attain.Contract.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Module.Scim
{
    /// <summary>
    /// Registers the services of the SCIM module.
    /// </summary>
    [Export(typeof(IModule))]
    public class AttainModuleScim : IModule
    {
        public void Configure(IModuleServiceCollection services)
        {
            services.AddDbContext<ScimDbContext>();
        }
    }
}
