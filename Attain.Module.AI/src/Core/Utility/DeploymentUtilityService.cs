/*
 * Reads and writes GAIChatDeployment rows (the AI provider deployments the chat balancer, the
 * worker service and realtime calls pick from) and returns them as DeploymentModel objects. The
 * list holds the active rows; delete is soft: it clears Active, so the row leaves every pick.
 */
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Module.AI.Contract.Models;
using Attain.Module.AI.Converters.E2M;
using Attain.Module.AI.Converters.M2E;
using Attain.Module.AI.Storage;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Module.AI.Core.Utility
{
    /// <summary>
    /// Every method works on GAIChatDeployment through Db and returns models built by ToModel; the
    /// class keeps no state of its own.
    /// </summary>
    [ServiceExport(typeof(IDeploymentUtilityService), typeof(IAiCoreUtilityService))]
    public class DeploymentUtilityService : AiCoreUtilityService, IDeploymentUtilityService
    {
        public DeploymentUtilityService(AiCoreDependencies coreDependencies) : base(coreDependencies)
        {
        }

        [LogBefore("get all AI deployments")]
        public async Task<List<DeploymentModel>> GetAllAsync(CancellationToken cancellationToken = default)
        {
            // Inactive rows are left out and the rest come ordered by Id, so the list order stays
            // the same between calls.
            var entities = await Db.Set<GAIChatDeployment>()
                .AsNoTracking()
                .Where(d => d.Active)
                .OrderBy(d => d.Id)
                .ToListAsync(cancellationToken);
            return entities.Select(e => e.ToModel()).ToList();
        }

        [LogBefore("get AI deployment #{id}")]
        public async Task<DeploymentModel> GetByIdAsync(int id, CancellationToken cancellationToken = default)
        {
            // There is no Active filter here, so a soft-deleted deployment can still be read by
            // its id; an unknown id gives null.
            var entity = await Db.Set<GAIChatDeployment>()
                .AsNoTracking()
                .FirstOrDefaultAsync(d => d.Id == id, cancellationToken);
            return entity?.ToModel();
        }

        [LogBefore("create AI deployment")]
        public async Task<DeploymentModel> CreateAsync(DeploymentModel model, CancellationToken cancellationToken = default)
        {
            ArgumentNullException.ThrowIfNull(model);

            var entity = model.ToEntity();
            // Reset so that the identity column assigns the key, whatever the model carried. After
            // the save the entity holds the new Id, which the returned model shows.
            entity.Id = 0;
            Db.Set<GAIChatDeployment>().Add(entity);
            await Db.SaveChangesAsync(cancellationToken);
            return entity.ToModel();
        }

        [LogBefore("update AI deployment #{id}")]
        public async Task<DeploymentModel> UpdateAsync(int id, DeploymentModel model, CancellationToken cancellationToken = default)
        {
            ArgumentNullException.ThrowIfNull(model);

            // Loaded tracked, because UpdateEntity changes this instance and SaveChangesAsync
            // writes only what the context tracks. An unknown id returns null without a write.
            var entity = await Db.Set<GAIChatDeployment>().FirstOrDefaultAsync(d => d.Id == id, cancellationToken);
            if (entity is null)
                return null;

            model.UpdateEntity(entity);
            await Db.SaveChangesAsync(cancellationToken);
            return entity.ToModel();
        }

        [LogBefore("delete AI deployment #{id}")]
        public async Task<bool> DeleteAsync(int id, CancellationToken cancellationToken = default)
        {
            var entity = await Db.Set<GAIChatDeployment>().FirstOrDefaultAsync(d => d.Id == id, cancellationToken);
            if (entity is null)
                return false;

            // The row stays, but GetAllAsync stops listing it. Deleting an already inactive row
            // saves again and still returns true.
            entity.Active = false;
            await Db.SaveChangesAsync(cancellationToken);
            return true;
        }
    }
}
