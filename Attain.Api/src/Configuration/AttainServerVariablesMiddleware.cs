/*
 * Creates one feature instance per request and registers it under both interfaces before the rest
 * of the pipeline runs, so components reading either interface share the same instance.
 */
using Attain.Api.Configuration.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using System.Threading.Tasks;

namespace Attain.Api.Configuration;

/// <summary>
/// Sets an <c>EnvironmentServerVariablesFeature</c> as the server-variables feature of each request.
/// </summary>
public class AttainServerVariablesMiddleware
{
	private readonly RequestDelegate _next;

	public AttainServerVariablesMiddleware(RequestDelegate next)
	{
		_next = next;
	}

	public async Task InvokeAsync(HttpContext context)
	{
		var feature = new EnvironmentServerVariablesFeature();
		context.Features.Set<IServerVariablesFeature>(feature);
		context.Features.Set<IKeyedServerVariablesFeature>(feature);

		await _next(context);
	}
}
