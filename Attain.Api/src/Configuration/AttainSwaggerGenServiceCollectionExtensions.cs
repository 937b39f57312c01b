/*
 * Registers Swagger generation with one document per API version group and an inclusion rule that
 * places each action only in documents matching its declared versions. It also adds a bearer JWT
 * scheme required on every operation and XML comments from the executing assembly's documentation
 * file. The app factory is invoked inside the options callback, so the version list is read when
 * the options are built, not at registration.
 */
using Asp.Versioning.ApiExplorer;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.OpenApi.Models;
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Attain.Api.Configuration;

public static class AttainSwaggerGenServiceCollectionExtensions
{
	public static IServiceCollection AddAttainSwaggerGen(this IServiceCollection services, Func<WebApplication> app)
	{
		services.AddSwaggerGen(c =>
		{
			// A null application from the factory means no documents are declared here.
			var provider = app.Invoke()?.Services.GetRequiredService<IApiVersionDescriptionProvider>();
			if (provider != null)
			{
				foreach (var description in provider.ApiVersionDescriptions)
				{
					c.SwaggerDoc(description.GroupName, new OpenApiInfo
					{
						Title = "Attain.Api",
						Version = $"v{description.ApiVersion}"
					});
				}
			}

			c.DocInclusionPredicate((version, desc) =>
			{
				// Actions without ApiVersionMetadata are excluded from every document. Otherwise
				// the document name must equal "v" followed by the string form of one of the
				// declared versions.
				if (desc.ActionDescriptor.EndpointMetadata.OfType<Asp.Versioning.ApiVersionMetadata>().FirstOrDefault() is (var model, _))
				{
					var versions = model.DeclaredApiVersions;
					return versions != null && versions.Any(v => $"v{v}" == version);
				}
				return false;
			});

			// When several actions share a route and HTTP method, the first description is kept
			// and the rest are dropped from the document.
			c.ResolveConflictingActions(apiDescriptions => apiDescriptions.First());

			c.AddSecurityDefinition("Bearer",
				new OpenApiSecurityScheme
				{
					In = ParameterLocation.Header,
					Description = "Please enter JWT with Bearer into field",
					Name = "Authorization",
					Type = SecuritySchemeType.Http,
					BearerFormat = "JWT",
					Scheme = "Bearer"
				});
			c.AddSecurityRequirement(new OpenApiSecurityRequirement {{
				new OpenApiSecurityScheme
				{
					Reference = new OpenApiReference
					{
						Type = ReferenceType.SecurityScheme,
						Id = "Bearer",
					},
				},
				Array.Empty<string>()
			}});

			var xmlFilename = $"{Assembly.GetExecutingAssembly().GetName().Name}.xml";
			var xmlPath = Path.Combine(AppContext.BaseDirectory, xmlFilename);
			// The XML file sits beside the binaries and is named after the executing assembly;
			// controller-level summaries are skipped.
			c.IncludeXmlComments(xmlPath, includeControllerXmlComments: false);
		});
		return services;
	}
}
