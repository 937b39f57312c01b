/*
 * Reads organizations from the database: either a single organization, loaded with its status and
 * item type and each of their subjects, then converted with ToModel, or a lightweight list of id,
 * title and active flag, ordered by title. Both queries go straight through the shared Db context
 * from UtilityService.
 */
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Utility;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Core.Utility;

[ServiceExport(typeof(IOrganizationsUtilityService), typeof(IUtilityService))]
public class OrganizationsUtilityService : UtilityService, IOrganizationsUtilityService {
  public OrganizationsUtilityService(CoreDependencies coreDependencies) : base(coreDependencies) { }

  [LogBefore("get organization #{id}")]
  public async Task<OrgModel> GetAsync(int id) {
    var item =
      await
        Db.Set<COROrg>()
          .Include(x => x.Status)
          .ThenInclude(s => s!.Subject)
          .Include(x => x.ItemType)
          .ThenInclude(t => t!.Subject)
          .FirstOrDefaultAsync(x => x.Id == id);

    // A missing id throws an AttainException instead of returning null, so callers of GetAsync
    // never get a null model.
    return (item ?? throw new AttainException($"Organization #{id} not found.")).ToModel();
  }

  [LogBefore("list organizations, including inactive: {includeInactive}")]
  public async Task<IReadOnlyList<UnitItemModel>> GetOrganizationsAsync(bool includeInactive = false, CancellationToken cancellationToken = default) {
    return await
    Db.Set<COROrg>()
      .AsNoTracking()
      .Where(o => includeInactive || (o.Status != null && o.Status.Open))
      .OrderBy(o => o.Title)
      .Select(o => new UnitItemModel {
        Id = o.Id,
        Title = o.Title,
        Active = o.Status != null && o.Status.Open
      })
      .ToListAsync(cancellationToken);
  }
}
