using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Attain.Core.Contract;
using Attain.Module.AI.Contract.Models;

namespace Attain.Module.AI.Core.Services
{
	/// <summary>
	/// Service for managing AI deployments (Azure OpenAI, OpenAI services).
	/// </summary>
	public interface IDeploymentService : ICoreService, IServiceWithCache
	{
		/// <summary>Retrieves all deployments.</summary>
		Task<List<DeploymentModel>> GetAllAsync(CancellationToken cancellationToken = default);

		/// <summary>Retrieves a deployment by ID.</summary>
		Task<DeploymentModel> GetByIdAsync(int id, CancellationToken cancellationToken = default);

		/// <summary>Creates a new deployment.</summary>
		Task<DeploymentModel> CreateAsync(DeploymentModel model, CancellationToken cancellationToken = default);

		/// <summary>Updates an existing deployment.</summary>
		Task<DeploymentModel> UpdateAsync(int id, DeploymentModel model, CancellationToken cancellationToken = default);

		/// <summary>Deletes a deployment.</summary>
		Task<bool> DeleteAsync(int id, CancellationToken cancellationToken = default);
	}
}
