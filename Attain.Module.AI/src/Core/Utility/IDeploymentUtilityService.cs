using Attain.Core.Contract;
using Attain.Module.AI.Contract.Models;

namespace Attain.Module.AI.Core.Utility
{
    /// <summary>
    /// Utility service for managing AI provider deployments.
    /// </summary>
    public interface IDeploymentUtilityService : IAiCoreUtilityService, IServiceWithCache
    {
        /// <summary>
        /// Retrieves all active deployments.
        /// </summary>
        Task<List<DeploymentModel>> GetAllAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Retrieves a specific deployment by ID.
        /// </summary>
        Task<DeploymentModel?> GetByIdAsync(int id, CancellationToken cancellationToken = default);

        /// <summary>
        /// Creates a new deployment.
        /// </summary>
        Task<DeploymentModel?> CreateAsync(DeploymentModel model, CancellationToken cancellationToken = default);

        /// <summary>
        /// Updates an existing deployment.
        /// </summary>
        Task<DeploymentModel?> UpdateAsync(int id, DeploymentModel model, CancellationToken cancellationToken = default);

        /// <summary>
        /// Soft-deletes a deployment.
        /// </summary>
        Task<bool> DeleteAsync(int id, CancellationToken cancellationToken = default);
    }
}
