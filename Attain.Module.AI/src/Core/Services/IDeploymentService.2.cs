/*
 * Declares create, read, update and delete operations for model deployments, each taking an
 * optional cancellation token.
 */
using Attain.Core.Contract;
using Attain.Module.AI.Contract.Models;

namespace Attain.Module.AI.Core.Services;

public interface IDeploymentService : ICoreService, IServiceWithCache
{
    Task<List<DeploymentModel>> GetAllAsync(CancellationToken cancellationToken = default);
    Task<DeploymentModel> GetByIdAsync(int id, CancellationToken cancellationToken = default);
    Task<DeploymentModel> CreateAsync(DeploymentModel model, CancellationToken cancellationToken = default);
    /// <summary>
    /// Takes the id separately from the model, so the id inside the model is not what selects the
    /// row.
    /// </summary>
    Task<DeploymentModel> UpdateAsync(int id, DeploymentModel model, CancellationToken cancellationToken = default);
    /// <summary>
    /// Reports the outcome as a bool rather than returning the removed deployment.
    /// </summary>
    Task<bool> DeleteAsync(int id, CancellationToken cancellationToken = default);
}
