/*
 * Adds Swagger UI with one endpoint per API version group at /swagger/{group}/swagger.json,
 * matching documents named by group; the provider factory is invoked when the UI options are
 * built.
 */
using Asp.Versioning.ApiExplorer;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using System;

namespace Attain.Api.Configuration;

public static class AttainSwaggerUIBuilderExtensions
{
	public static IApplicationBuilder UseAttainSwaggerUI(this IApplicationBuilder app, Func<IServiceProvider> services)
	{
		return app.UseSwaggerUI(c =>
		{
			var provider = services.Invoke().GetRequiredService<IApiVersionDescriptionProvider>();
			foreach (var description in provider.ApiVersionDescriptions)
			{
				c.SwaggerEndpoint($"/swagger/{description.GroupName}/swagger.json", description.GroupName ?? "");
			}
		});
	}
}
