/*
 * Declares the department admin contract. It lists and upserts departments, reads the pickable
 * individuals and a department's member IDs, replaces a membership list and deletes a department,
 * all async and cancellable.
 */
using Attain.Contract.Models;
using Attain.Core.Contract;
using System.Threading;
using System.Threading.Tasks;

namespace Attain.Core.Admin;

/// <summary>
/// Manages departments and their member individuals.
/// </summary>
public interface IDepartmentsAdminService : IAdminService, IServiceWithCache
{
    /// <summary>
    /// The flag decides whether inactive departments appear in the returned list.
    /// </summary>
    Task<System.Collections.Generic.IList<DepartmentModel>> GetDepartmentsAsync(bool includeInactive, CancellationToken cancellationToken);
    /// <summary>
    /// One method covers both creating and updating a department and returns the resulting
    /// department.
    /// </summary>
    Task<DepartmentModel> UpsertDepartmentAsync(DepartmentUpsertModel model, CancellationToken cancellationToken);
    /// <summary>Individuals available for the membership picker.</summary>
    Task<System.Collections.Generic.IList<DepartmentIndividualModel>> GetIndividualsAsync(CancellationToken cancellationToken);
    /// <summary>The department's assigned member IND_IDs.</summary>
    Task<System.Collections.Generic.IList<int>> GetMembersAsync(int departmentId, CancellationToken cancellationToken);
    /// <summary>Saves the department's membership; returns the department.</summary>
    Task<DepartmentModel> SaveMembersAsync(int departmentId, System.Collections.Generic.IList<int> indIds, CancellationToken cancellationToken);
    /// <summary>
    /// Deletion reports its outcome as a boolean instead of returning the department.
    /// </summary>
    Task<bool> DeleteDepartmentAsync(int departmentId, CancellationToken cancellationToken);
}
