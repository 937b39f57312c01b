/*
 * Reads the Attain, Integrations and WebFetchService configuration sections of the builder's
 * configuration, binding them afresh on each call. The first two throw AttainException when
 * nothing binds, while WebFetchService falls back to default settings.
 */
using Attain.Contract;
using Attain.Core.Contract.Configuration;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Attain.Api.Configuration;

[Export(typeof(IAttainSettingsProvider))]
public class AttainSettingsProvider: IAttainSettingsProvider
{
	private IHostApplicationBuilder _hostApplicationBuilder;
	public AttainSettingsProvider(IHostApplicationBuilder hostApplicationBuilder)
	{
		_hostApplicationBuilder = hostApplicationBuilder;
	}

	public AttainSettings Get()
	{
		var section = _hostApplicationBuilder.Configuration.GetSection("Attain");
		// Get<T> yields null when the section is absent or empty, which triggers the throw. Any
		// configuration source can supply the section, not only the JSON file named in the
		// message.
		return section.Get<AttainSettings>() ?? throw new AttainException("Attain Settings section missing from appsettings.json file.");
	}
	public IntegrationsSettings GetIntegrations()
	{
		var section = _hostApplicationBuilder.Configuration.GetSection("Integrations");
		return section.Get<IntegrationsSettings>() ?? throw new AttainException("Integrations Settings section missing from appsettings.json file.");
	}

	public WebFetchServiceSettings GetWebFetchService()
	{
		var section = _hostApplicationBuilder.Configuration.GetSection("WebFetchService");
		return section.Get<WebFetchServiceSettings>() ?? new WebFetchServiceSettings();
	}
}
