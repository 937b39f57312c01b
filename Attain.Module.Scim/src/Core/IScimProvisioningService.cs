using Newtonsoft.Json.Linq;
using Attain.Module.Scim.Storage.Entities;
using Attain.Core;

namespace Attain.Module.Scim.Core
{
    /// <summary>
    /// Framework independent implementation of the SCIM user provisioning operations.
    /// </summary>
    public interface IScimProvisioningService
    {
        /// <summary>
        /// Retrieves the identities matching the filter (only the equality comparison of any
        /// single attribute is supported at the moment). Returns the identities and the total
        /// number of identities matching the filter.
        /// </summary>
        Task<(IReadOnlyList<EXTScimUser> scimUsers, int totalResults)> QueryAsync(string? filter, int startIndex, int count, string correlationIdentifier);

        /// <summary>
        /// Creates a new identity representing the attributes of the SCIM `User` resource provided.
        /// </summary>
        Task<EXTScimUser?> CreateAsync(JObject resource, string correlationIdentifier);

        /// <summary>
        /// Retrieves the identity identified by the identifier. Retuns `null` if the identity is not found.
        /// </summary>
        Task<EXTScimUser?> RetrieveAsync(string identifier, string correlationIdentifier);

        /// <summary>
        /// Modifies the identity identified by the identifier according to the operations provided with
        /// the SCIM `PatchOp` request. Returns `null` if the identity is not found.
        /// </summary>
        Task<EXTScimUser?> UpdateAsync(string identifier, JObject patchRequest, string correlationIdentifier);

        /// <summary>
        /// Deletes the identity identified by the identifier.
        /// </summary>
        Task DeleteAsync(string identifier, string correlationIdentifier);
        
        /// <summary>
        /// Sends an email to pre-configured user group alerting about an anomalous interaction with the SCIM provisioning API.
        /// </summary>
        void SendScimAlertEmail(string alertDescription);

    }
}
