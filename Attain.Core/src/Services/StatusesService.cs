/*
 * Scoped service, exported under IStatusesService and ICoreService, whose single operation awaits
 * Utility.Statuses.SetFieldAsync with the status id, field name and value. It returns the helper's
 * bool unchanged and keeps no state.
 */
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Configuration;
using Attain.Core.Contract.Services;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Core.Services;

[ServiceFilter]
[ServiceExport(typeof(IStatusesService), typeof(ICoreService), DependencyScope.Scoped)]
public class StatusesService : CoreService, IStatusesService
{
	public StatusesService(CoreDependencies coreDependencies) : base(coreDependencies)
	{
	}

	[LogBefore("set the status #{id} field '{field}' to '{value}'")]
	public async Task<bool> SetFieldAsync(int id, string field, string value) => await Utility.Statuses.SetFieldAsync(id, field, value);

}
