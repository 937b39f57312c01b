/*
 * Converts a stored deployment into its API model without ever including the stored API key.
 */
using Attain.Module.AI.Contract.Models;
using Attain.Module.AI.Storage;

namespace Attain.Module.AI.Converters.E2M
{
    public static class GAIChatDeploymentExtensions
    {
        /// <summary>
        /// Converts a GAIChatDeployment entity to a DeploymentModel
        /// </summary>
        public static DeploymentModel ToModel(this GAIChatDeployment deployment)
        {
            if (deployment == null) return null;
            
            // APIKey is always null in the result, and HasAPIKey reports only whether a key is
            // stored. Because IsNullOrEmpty is used, a stored key of "   " reports true.
            return new DeploymentModel
            {
                Id = deployment.Id,
                Host = deployment.Host,
                Name = deployment.Name,
                APIKey = null,
                HasAPIKey = !string.IsNullOrEmpty(deployment.APIKey),
                Active = deployment.Active,
                Preview = deployment.Preview,
                Type = deployment.Type,
                CreatedAt = deployment.CreatedAt.AsUtc(),
                ModifiedAt = deployment.ModifiedAt.AsUtc()
            };
        }
    }
}
