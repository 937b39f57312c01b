using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Attain.Module.AI.Core.Utility;
using Attain.Module.AI.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Module.AI.Core.Services
{
    /// <summary>
    /// Represents a service responsible for managing AI model deployments, including retrieval, creation,
    /// update, and deletion of deployment models. Implements <see cref="IDeploymentService"/> and extends
    /// <see cref="AiCoreService"/>.
    /// </summary>
    /// <remarks>This service acts as a façade, delegating all persistence
    /// operations to the underlying <see cref="IDeploymentUtilityService"/>. It is typically registered within a
    /// dependency injection container for access throughout an application.</remarks>
    [ServiceExport(typeof(IDeploymentService), typeof(ICoreService), DependencyScope.Scoped)]
    [ServiceFilter]
    public class DeploymentService : AiCoreService, IDeploymentService
    {
        private readonly IDeploymentUtilityService _utility;

        public DeploymentService(AiCoreDependencies coreDependencies, IDeploymentUtilityService utility) : base(coreDependencies)
        {
            _utility = utility;
        }

        public Task<List<DeploymentModel>> GetAllAsync(CancellationToken cancellationToken = default)
        {
            return _utility.GetAllAsync(cancellationToken);
        }

        public Task<DeploymentModel> GetByIdAsync(int id, CancellationToken cancellationToken = default)
        {
            return _utility.GetByIdAsync(id, cancellationToken);
        }

        public Task<DeploymentModel> CreateAsync(DeploymentModel model, CancellationToken cancellationToken = default)
        {
            return _utility.CreateAsync(model, cancellationToken);
        }

        public Task<DeploymentModel> UpdateAsync(int id, DeploymentModel model, CancellationToken cancellationToken = default)
        {
            return _utility.UpdateAsync(id, model, cancellationToken);
        }

        public Task<bool> DeleteAsync(int id, CancellationToken cancellationToken = default)
        {
            return _utility.DeleteAsync(id, cancellationToken);
        }
    }
}
