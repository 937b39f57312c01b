/*
 * Groups connection settings for four external services into one object, with each service in its
 * own class of plain string properties. Nothing here validates or defaults a value, so any section
 * or value left out of the source stays null.
 */
namespace Attain.Contract
{
    public class IntegrationsSettings
    {
        public ServiceNowIntegrationSettings ServiceNow { get; set; }
        public DevOpsIntegrationSettings DevOps { get; set; }
        public TeamsIntegrationSettings Teams { get; set; }
        public SharePointIntegrationSettings SharePoint { get; set; }
    }

    public class ServiceNowIntegrationSettings
    {
        public string Instance { get; set; }
        public string Token { get; set; }
    }

    public class DevOpsIntegrationSettings
    {
        public string Organization { get; set; }
        public string Username { get; set; }
        public string Pat { get; set; }
    }

    public class TeamsIntegrationSettings
    {
        public string ClientId { get; set; }
        public string ClientToken { get; set; }
        public string TenantId { get; set; }
    }

    public class SharePointIntegrationSettings
    {
        public string ClientId { get; set; }
        public string ClientToken { get; set; }
        public string TenantId { get; set; }
        /// <summary>
        /// Held as a string, so a page size has to be parsed before use and may be null or
        /// non-numeric.
        /// </summary>
        public string SitesPageSize { get; set; }
    }

    internal class Justification
    {
        public const string EasyDebug = "Easy debugging with breakpoints";
    }
}
