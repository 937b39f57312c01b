using Attain.Contract;
using Attain.Contract.Models;
using Attain.Core.Contract;
using System.Threading.Tasks;

namespace Attain.Core.Admin
{
    /// <summary>
    /// Defines achievement ETL operations including loading from CSV sources
    /// and saving achievement data with optional enrichment
    /// </summary>
    /// <remarks>
    /// Supports enrichment workflow and progress reporting for large dataset processing
    /// </remarks>
    public interface ILoadAchievementsAdminService : IAdminService, IServiceWithCache
    {
        /// <summary>
        /// Loads achievement data from CSV with optional enrichment
        /// </summary>
        /// <param name="data">The CSV data</param>
        /// <param name="uri">The source uri</param>
        /// <param name="progress">The progress reporter</param>
        /// <returns>A task representing the result of the load operation</returns>
        Task<EtlAchResultModel> LoadFromCsvAsync(byte[] data, string uri, IProgressHandler progress = null);

        /// <summary>
        /// Saves achievement from CSV data with optional enrichment
        /// </summary>
        /// <param name="input">The achievement enrichment input model</param>
        /// <param name="progress">The progress reporter</param>
        /// <returns>A task representing the result of the save operation</returns>
        Task<EtlAchResultModel> SaveFromCsvAsync(EtlAchResultModel input, string uri, IProgressHandler progress = null, int[] sourceIds = null
            , System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        /// Generates security data and linkage having saved the initial records
        /// </summary>
        /// <param name="input">The achievement enrichment input model</param>
        /// <returns>A task representing the result of the security and linkage operation</returns>
        Task<bool> GenerateSecurityAndSuggestionsAsync(EtlAchResultModel input);
    }
}
