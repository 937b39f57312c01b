using Attain.Contract;
using Attain.Contract.Models;
using Attain.Contract.Models.ExternalSources;
using Attain.Contract.Models.Features;
using Attain.Core.Contract;
using System.Threading.Tasks;

namespace Attain.Core.Admin
{
    /// <summary>
    /// Defines individual ETL operations including loading from CSV sources
    /// and saving individual data with optional enrichment
    /// </summary>
    /// <remarks>
    /// Supports enrichment workflow and progress reporting for large dataset processing
    /// </remarks>
    public interface ILoadIndividualsAdminService : IAdminService, IServiceWithCache
    {
        /// <summary>
        /// Loads individual data from CSV with optional enrichment
        /// </summary>
        /// <param name="data">The CSV data</param>
        /// <param name="uri">The source uri</param>
        /// <param name="progress">The progress reporter</param>
        /// <returns>A task representing the result of the load operation</returns>
        Task<EtlIndResultModel> LoadFromCsvAsync(byte[] data, string uri, IProgressHandler progress = null);

        /// <summary>
        /// Saves individual from CSV data with optional enrichment
        /// </summary>
        /// <param name="input">The individual enrichment input model</param>
        /// <param name="progress">The progress reporter</param>
        /// <returns>A task representing the result of the save operation</returns>
        Task<EtlIndResultModel> SaveFromCsvAsync(EtlIndResultModel input, string uri, IProgressHandler progress = null);
    }
}
