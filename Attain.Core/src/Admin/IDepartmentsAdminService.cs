/*
 * Declares the admin contract for departments: listing them with or without inactive ones,
 * creating or updating one, and managing membership as lists of individual ids.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Attain.Contract.Models;
using Attain.Core.Contract;

namespace Attain.Core.Admin
{
    public interface IDepartmentsAdminService : IAdminService, IServiceWithCache
    {
        Task<IList<DepartmentModel>> GetDepartmentsAsync(bool includeInactive, CancellationToken cancellationToken);

        Task<DepartmentModel> UpsertDepartmentAsync(DepartmentUpsertModel model, CancellationToken cancellationToken);

        Task<IList<DepartmentIndividualModel>> GetIndividualsAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Members come back as bare int ids, the same shape that SaveMembersAsync accepts.
        /// </summary>
        Task<IList<int>> GetMembersAsync(int departmentId, CancellationToken cancellationToken);

        /// <summary>
        /// Takes one department's id list and returns the department model after saving.
        /// </summary>
        Task<DepartmentModel> SaveMembersAsync(int departmentId, IList<int> indIds, CancellationToken cancellationToken);
    }
}
