/*
 * Registers MVC controllers with AttainControllerResultFilter added as a global filter on every
 * action, and returns the builder for further configuration.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Api.Configuration
{
    public static class AttainControllersServiceCollectionExtensions
    {
        public static IMvcBuilder AddAttainControllers(this IServiceCollection services)
        {
            var builder = services.AddControllers(options =>
            {
                options.Filters.Add<AttainControllerResultFilter>();
            });

            return builder;
        }
    }
}
