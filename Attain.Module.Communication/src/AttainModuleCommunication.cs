/*
 * Exports the communication module as an IModule whose Configure registers no services.
 */
using Attain.Contract.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Module.Communication
{
    [Export(typeof(IModule))]
    public class AttainModuleCommunication : IModule
    {
        public void Configure(IModuleServiceCollection services)
        {
        }
    }
}
