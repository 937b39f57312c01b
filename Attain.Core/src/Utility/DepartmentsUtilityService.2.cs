/*
 * Reads departments from the database as lightweight DepItemModel rows sorted by title, leaving
 * out inactive ones unless the caller asks for them.
 */
using Attain.Contract.Enums;
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Utility;
using Attain.Storage;
using Attain.Storage.Entities;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.EntityFrameworkCore;
using System.Linq;

namespace Attain.Core.Utility;

[ServiceExport(typeof(IDepartmentsUtilityService), typeof(IUtilityService))]
public class DepartmentsUtilityService : UtilityService, IDepartmentsUtilityService
{
	public DepartmentsUtilityService(CoreDependencies coreDependencies) : base(coreDependencies) { }

	[LogBefore("get departments, including inactive: {includeInactive}")]
	public async Task<IReadOnlyList<DepItemModel>> GetDepartmentsAsync(bool includeInactive = false, CancellationToken cancellationToken = default)
	{
		// The filter keeps every row when includeInactive is true and only Active rows otherwise;
		// AsNoTracking suits this read-only projection, since the entities are never changed.
		return await Db.Set<CORDepartment>().AsNoTracking()
			.Where(d => includeInactive || d.Active)
			.OrderBy(d => d.Title)
			.Select(d => new DepItemModel { Id = d.Id, Title = d.Title , Active = d.Active })
			.ToListAsync(cancellationToken);
	}
}
