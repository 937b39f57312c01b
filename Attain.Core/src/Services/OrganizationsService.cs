/*
 * Reads organizations as a scoped service, passing each request to Utility.Organizations. The
 * class is declared for export under IOrganizationsService and ICoreService with
 * DependencyScope.Scoped.
 */
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Configuration;
using Attain.Core.Contract.Services;
using Attain.Contract.Models;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Attain.Core.Services
{

	[ServiceFilter]
	[ServiceExport(typeof(IOrganizationsService), typeof(ICoreService), DependencyScope.Scoped)]
	public class OrganizationsService : CoreService, IOrganizationsService
	{
		public OrganizationsService(CoreDependencies coreDependencies) : base(coreDependencies) { }

		[LogBefore("get organization #{id}")]
		public async Task<OrgModel> GetAsync(int id)
		{
			return await Utility.Organizations.GetAsync(id);
		}

		[LogBefore("list organizations, including inactive: {includeInactive}")]
		public async Task<IReadOnlyList<UnitItemModel>> GetListAsync(bool includeInactive = false)
		{
			// default(CancellationToken) is the same as CancellationToken.None, so this list call
			// cannot be cancelled from here; includeInactive defaults to false.
			return await Utility.Organizations.GetOrganizationsAsync(includeInactive, default(CancellationToken));
		}
	}
}
