/*
 * Reads the security settings of one item through Utility.Security as a scoped service, exported
 * under ISecurityService and ICoreService.
 */
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Configuration;
using Attain.Core.Contract.Services;
using Microsoft.Extensions.DependencyInjection;
using System.Threading.Tasks;

namespace Attain.Core.Services
{

	[ServiceFilter]
	[ServiceExport(typeof(ISecurityService), typeof(ICoreService), DependencyScope.Scoped)]
	public class SecurityService : CoreService, ISecurityService
	{
		public SecurityService(CoreDependencies coreDependencies) : base(coreDependencies) { }

		[LogBefore("get security settings for item #{id} of type '{type}'")]
		public async Task<SecuritySettingsModel> GetSecuritySettingsAsync(int id, string type)
		{
			// The item is named by its id and a type string, both passed as given.
			return await Utility.Security.GetSecuritySettingsAsync(id, type);
		}
	}
}
