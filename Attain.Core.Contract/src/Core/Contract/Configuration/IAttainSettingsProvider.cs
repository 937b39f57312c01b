/*
 * Contract that returns the AttainSettings, IntegrationsSettings and WebFetchServiceSettings
 * objects.
 */
using Attain.Contract;

namespace Attain.Core.Contract.Configuration {
  public interface IAttainSettingsProvider {
    AttainSettings Get();
    IntegrationsSettings GetIntegrations();
    WebFetchServiceSettings GetWebFetchService();
  }
}
