/*
 * Declares a department lookup that returns a read-only list, with inactive departments excluded
 * by default and cancellation supported.
 */
using Attain.Contract.Models;

namespace Attain.Core.Contract.Utility;

public interface IDepartmentsUtilityService : IUtilityService, IServiceWithCache
{
	Task<IReadOnlyList<DepItemModel>> GetDepartmentsAsync(bool includeInactive = false, CancellationToken cancellationToken = default);
}
