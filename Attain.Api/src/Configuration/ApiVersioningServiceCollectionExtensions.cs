/*
 * Registers API versioning with version 7 as the default for requests that name no version, and
 * reports supported versions in responses. The explorer groups endpoints by format, so version 7
 * gives "v7", and substitutes the version into route templates.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Asp.Versioning;

namespace Attain.Api.Configuration;

public static class ApiVersioningServiceCollectionExtensions
{
  public static IApiVersioningBuilder AddAttainApiVersioning(this IServiceCollection services)
  {
    return services.AddApiVersioning(options =>
    {
      options.DefaultApiVersion = new ApiVersion(7);
      options.AssumeDefaultVersionWhenUnspecified = true;
      options.ReportApiVersions = true;
    }).AddApiExplorer(options =>
    {
      options.GroupNameFormat = "'v'VVV";
      options.SubstituteApiVersionInUrl = true;
    });
  }
}
