/*
 * Forwards quality assessment calls from controllers to the injected quality advisor utility. It
 * passes achId, factor and models unchanged and returns the utility's task without awaiting it.
 */
using System.Threading;
using System.Threading.Tasks;
using Attain.Contract.Enums;
using Attain.Core.Contract;
using Attain.Core.Contract.Configuration;
using Attain.Module.AI.Contract.Models;
using Attain.Module.AI.Core.Utility;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Module.AI.Core.Services
{
	/// <summary>
	/// Quality assessments for the controllers; hands every call to <see cref="IQualityAdvisorUtilityService"/>.
	/// </summary>
	[ServiceExport(typeof(IQualityAdvisorService), typeof(ICoreService), DependencyScope.Scoped)]
	[ServiceFilter]
	public class QualityAdvisorService : AiCoreService, IQualityAdvisorService
	{
		/// <summary>
		/// Set only by the constructor, with no null check; all three methods depend on it.
		/// </summary>
		private readonly IQualityAdvisorUtilityService _utility;

		public QualityAdvisorService(AiCoreDependencies coreDependencies, IQualityAdvisorUtilityService utility) : base(coreDependencies)
		{
			_utility = utility;
		}

		public Task<AchQualityModel> GetAsync(int achId, AchievementQualityFactor factor, CancellationToken cancellationToken = default) => _utility.GetAsync(achId, factor, cancellationToken);

		/// <summary>
		/// Takes the same arguments as GetAsync; only the utility method it calls differs.
		/// </summary>
		public Task<AchQualityModel> AdviseAsync(int achId, AchievementQualityFactor factor, CancellationToken cancellationToken = default) => _utility.AdviseAsync(achId, factor, cancellationToken);

		/// <summary>
		/// The bool result comes straight from the utility.
		/// </summary>
		public Task<bool> ApplyAsync(AchQualityModel achQuality, CancellationToken cancellationToken = default) => _utility.ApplyAsync(achQuality, cancellationToken);
	}
}
