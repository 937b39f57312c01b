/*
 * Optional Azure application credentials: client id, client token and tenant, each possibly null.
 */
namespace Attain.Contract
{
    public class AzureSettings
    {
        public string? ClientId { get; set; }

        public string? ClientToken { get; set; }

        public string? TenantId { get; set; }
    }
}
