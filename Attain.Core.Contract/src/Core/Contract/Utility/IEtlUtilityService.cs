/*
 * Declares ETL access. Raw bytes with a source URI and an ExtractSource go in and an int comes
 * out. Transform rows can be pivoted into individual models, and the latest log entries can be
 * listed.
 */
using Attain.Contract.Enums;
using Attain.Contract.Models;
using Attain.Storage.Entities;

namespace Attain.Core.Contract.Utility;

public interface IEtlUtilityService : IUtilityService, IServiceWithCache
{
	Task<int> PerformETLAsync(byte[] data, string uri, ExtractSource source);

	ICollection<EtlIndividualModel> PivotIndividualEntry(ICollection<EXTTransform> transforms);

	// List latest log
	Task<ICollection<EtlLogModel>> GetLatestLogAsync();
}
