/*
 * Builds the browser redirect URL to the ADFS WS-Federation sign-in endpoint listed in the
 * configured metadata document. The metadata must come over HTTPS unless its address is loopback.
 * A new ConfigurationManager is created on each call, so the metadata is retrieved every time.
 */
using Attain.Contract;
using Microsoft.IdentityModel.Protocols;
using Microsoft.IdentityModel.Protocols.WsFederation;
using System;
using System.Threading.Tasks;
using System.Web;

namespace Attain.Api.Configuration;

public class FederationDataProvider
{
	public static async Task<string> BuildFederationUriAsync(string token, AttainSettings attainSettings)
	{
		var metadataUrl = attainSettings.Authentication.Adfs.MetadataUrl;
		var realm = attainSettings.Authentication.Adfs.Realm;

		var configurationManager = new ConfigurationManager<WsFederationConfiguration>(metadataUrl, new WsFederationConfigurationRetriever(),
			new HttpDocumentRetriever { RequireHttps = !AttainAuthServiceCollectionExtensions.IsLoopback(metadataUrl) });

		var configuration = await configurationManager.GetConfigurationAsync();
		// Metadata without a passive endpoint is treated as a configuration error and throws.
		var loginEndpoint = configuration.TokenEndpoint ?? throw new InvalidOperationException("No WS-Federation passive endpoint found.");
		var uriBuilder = new UriBuilder(loginEndpoint);
		// Existing query parameters on the endpoint are kept, and ToString URL-encodes the added
		// values, including the token inside wctx.
		var query = HttpUtility.ParseQueryString(uriBuilder.Query);
		query["wtrealm"] = realm;
		query["wctx"] = $"WsAttain={token}";
		query["wa"] = "wsignin1.0";

		uriBuilder.Query = query.ToString();
		return uriBuilder.ToString();
	}
}
