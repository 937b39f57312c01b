using System.Threading;
using System.Threading.Tasks;
using Attain.Contract.Enums;
using Attain.Core.Contract;
using Attain.Module.AI.Contract.Models;

namespace Attain.Module.AI.Core.Services
{
	/// <summary>
	/// Service for the AI quality assessment of achievement descriptions (the rating controller's calls).
	/// </summary>
	public interface IQualityAdvisorService : ICoreService, IServiceWithCache
	{
		/// <summary>The stored assessment of an achievement metric, assessing it if there is none.</summary>
		Task<AchQualityModel> GetAsync(int achId, AchievementQualityFactor factor, CancellationToken cancellationToken = default);

		/// <summary>Forces a new assessment of an achievement metric.</summary>
		Task<AchQualityModel> AdviseAsync(int achId, AchievementQualityFactor factor, CancellationToken cancellationToken = default);

		/// <summary>Applies an assessed score and recommendation to an achievement.</summary>
		Task<bool> ApplyAsync(AchQualityModel achQuality, CancellationToken cancellationToken = default);
	}
}
