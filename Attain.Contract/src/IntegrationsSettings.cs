/*
 * Connection settings for four external services, ServiceNow, DevOps, Teams and SharePoint. Each
 * has one plain section, all strings, and each stays null until configuration fills it, except the
 * base addresses of ServiceNow, DevOps and SharePoint, which default to the public hosts.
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
        /// <summary>
        /// Base address of the ServiceNow API; "[i]" in it stands for <see cref="Instance"/>. Defaults to
        /// the public ServiceNow host of the instance; a local stand-in is reached by setting it.
        /// </summary>
        public string BaseUrl { get; set; } = "https://[i].service-now.com/";
    }

    public class DevOpsIntegrationSettings
    {
        public string Organization { get; set; }
        public string Username { get; set; }
        public string Pat { get; set; }
        /// <summary>
        /// Base address of the Azure DevOps API, followed by <see cref="Organization"/> in each request.
        /// Defaults to the public Azure DevOps host; a local stand-in is reached by setting it.
        /// </summary>
        public string BaseUrl { get; set; } = "https://dev.azure.com/";
    }

    public class TeamsIntegrationSettings
    {
        public string ClientId { get; set; }
        public string ClientToken { get; set; }
        public string TenantId { get; set; }
        /// <summary>Microsoft Graph base address; empty: https://graph.microsoft.com/v1.0/.</summary>
        public string GraphBaseUrl { get; set; }
        /// <summary>Token authority base address; empty: https://login.microsoftonline.com/.</summary>
        public string LoginBaseUrl { get; set; }
        /// <summary>Public address of the Teams ChatEvents endpoint that Graph posts change notifications to.</summary>
        public string NotificationUrl { get; set; }
    }

    public class SharePointIntegrationSettings
    {
        public string ClientId { get; set; }
        public string ClientToken { get; set; }
        public string TenantId { get; set; }
        /// <summary>
        /// Page size kept as text, so callers must convert it to a number and handle a missing or
        /// non-numeric value.
        /// </summary>
        public string SitesPageSize { get; set; }
        /// <summary>
        /// Microsoft Graph base address of the SharePoint sites and the avatars. Defaults to the public Graph host;
        /// a local stand-in is reached by setting it.
        /// </summary>
        public string GraphBaseUrl { get; set; } = "https://graph.microsoft.com/v1.0/";
        /// <summary>Token authority base address, followed by the tenant id. Defaults to the public host.</summary>
        public string LoginBaseUrl { get; set; } = "https://login.microsoftonline.com/";
    }
}
