/*
 * Administers departments and their member links through the EF Core context. Each public method
 * first calls Guard to check the site-administration feature, then reads or writes CORDepartment
 * and CORIndToDepartment rows. Department results come from the Departments projection, so the
 * upsert and member-save paths end by re-reading the saved department through GetDepartmentAsync.
 * Writes are staged on the tracked context and committed with at most one SaveChangesAsync per
 * call.
 */
using System.Runtime.CompilerServices;
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Storage;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Core.Admin;

/// <summary>
/// Admin operations for departments and their members: list, create/update and the
/// "manage people" read, every call behind <see cref="Attain.Contract.Enums.FeatureType.SiteAdministrationEnabled"/>.
/// Member save diffs the wanted set against the current links, inserts additions with the
/// Viewer role and removes deselected ones. People are only ever <i>linked</i> here, never deleted.
/// </summary>
[ServiceExport(typeof (IDepartmentsAdminService), typeof (IAdminService), DependencyScope.Scoped)]
public class DepartmentsAdminService : AdminService, IDepartmentsAdminService
{
    /// <summary>
    /// One context is shared by all methods of an instance, and entities loaded with tracking in
    /// the upsert and member-save paths are what SaveChangesAsync writes.
    /// </summary>
    private readonly AttainDbContext _db;

    public DepartmentsAdminService(
        CoreDependencies coreDependencies,
        AttainDbContext db) : base(coreDependencies)
    {
        _db = db;
    }

    [LogBefore("list departments (includeInactive={includeInactive})")]
    public async Task<IList<DepartmentModel>> GetDepartmentsAsync(
        bool                includeInactive,
        CancellationToken   cancellationToken)
    {
        Guard();

        // With includeInactive true the filter passes every row; otherwise only active departments
        // are returned, in title order.
        return await Departments()
            .Where(d => includeInactive || d.Active)
            .OrderBy(d => d.Title)
            .ToListAsync(cancellationToken);
    }

    [LogBefore("upsert department #{model.Id}")]
    public async Task<DepartmentModel> UpsertDepartmentAsync(
        DepartmentUpsertModel   model,
        CancellationToken       cancellationToken)
    {
        Guard();
        ArgumentNullException.ThrowIfNull(model);

        // A null title becomes empty and is rejected below; surrounding spaces are cut, so " Sales
        // " is stored as "Sales".
        string  title   = model.Title?.Trim() ?? string.Empty;

        if (title.Length == 0)
        {
            throw new AttainException("A department needs a title.");
        }

        // The comparison lowercases both sides inside the query, so it ignores case. It skips the
        // row being edited, so renaming department #3 from "sales" to "Sales" does not collide
        // with itself.
        bool    duplicate   = await _db.Set<CORDepartment>()
            .AsNoTracking()
            .AnyAsync(d => d.Id != model.Id && d.Title != null && d.Title.ToLower() == title.ToLower(),
                      cancellationToken);

        if (duplicate)
        {
            throw new AttainException($"A department named '{title}' already exists.");
        }

        CORDepartment   department;

        // Only a positive Id updates an existing row; zero or a negative Id creates a new
        // department and the given Id is not used.
        if (model.Id > 0)
        {
            department = await _db.Set<CORDepartment>()
                             .FirstOrDefaultAsync(d => d.Id == model.Id, cancellationToken)
                         ?? throw new AttainException($"Department #{model.Id} not found.");
            department.Title    = title;
            department.Active   = model.Active;
        }
        else
        {
            // The new entity's Id is filled in by SaveChangesAsync, which is why the re-read below
            // runs after the save.
            department = _db.Set<CORDepartment>()
                .Add(new CORDepartment
                {
                    Title   = title,
                    Active  = model.Active
                }).Entity;
        }

        await _db.SaveChangesAsync(cancellationToken);

        // Re-reading through the projection returns MemberCount, which the tracked entity does not
        // carry.
        return await GetDepartmentAsync(department.Id, cancellationToken);
    }

    [LogBefore("list individuals for department assignment")]
    public async Task<IList<DepartmentIndividualModel>> GetIndividualsAsync(
        CancellationToken   cancellationToken)
    {
        Guard();

        // This is one query with two correlated subqueries per individual. ManagerId is the parent
        // of the first link whose role mask has the Manager flag, or null when there is none. No
        // ordering is applied, so if several manager links exist the query does not fix which one
        // is chosen.
        var     rows = await (
            from i in _db.Set<CORInd>().AsNoTracking()
            select new
            {
                i.Id,
                i.FirstName,
                i.LastName,
                i.PreferredName,
                ManagerId = _db.Set<CORIndToInd>()
                    .Where(l => l.ChildId == i.Id && l.Role.Mask.HasFlag(Attain.Contract.Enums.Role.Manager))
                    .Select(l => (int?)l.ParentId)
                    .FirstOrDefault(),
                DepartmentIds = _db.Set<CORIndToDepartment>()
                    .Where(l => l.IndId == i.Id)
                    .Select(l => l.DepartmentId)
                    .ToList()
            }).ToListAsync(cancellationToken);

        // The display name is built in memory after the query. PreferredName "Bob", FirstName
        // "Robert" and LastName "Smith" give "Bob Smith". A blank PreferredName falls back to
        // FirstName, and Trim removes the space left by a missing part. Sorting uses this composed
        // name.
        return rows
            .Select(r => new DepartmentIndividualModel
            {
                Id              = r.Id,
                Title           = ((string.IsNullOrWhiteSpace(r.PreferredName) ? r.FirstName : r.PreferredName) + " " + r.LastName)
                                  .Trim(),
                ManagerId       = r.ManagerId,
                DepartmentIds   = r.DepartmentIds
            })
            .OrderBy(p => p.Title)
            .ToList();
    }

    [LogBefore("get members of department #{departmentId}")]
    public async Task<IList<int>> GetMembersAsync(
        int                 departmentId,
        CancellationToken   cancellationToken)
    {
        Guard();

        // Distinct collapses several link rows for one individual into a single id, the same way
        // MemberCount counts members.
        return await _db.Set<CORIndToDepartment>()
            .AsNoTracking()
            .Where(l => l.DepartmentId == departmentId)
            .Select(l => l.IndId)
            .Distinct()
            .ToListAsync(cancellationToken);
    }

    [LogBefore("save members of department #{departmentId}")]
    public async Task<DepartmentModel> SaveMembersAsync(
        int                 departmentId,
        IList<int>          indIds,
        CancellationToken   cancellationToken)
    {
        Guard();
        ArgumentNullException.ThrowIfNull(indIds);

        bool    exists  = await _db.Set<CORDepartment>().AsNoTracking()
            .AnyAsync(d => d.Id == departmentId, cancellationToken);

        if (!exists)
        {
            throw new AttainException($"Department #{departmentId} not found.");
        }

        // Ids of zero or less are dropped and duplicates collapse, so [5, 5, 0, 7] becomes {5, 7}.
        // An empty list removes every member.
        HashSet<int>    wanted      = indIds.Where(id => id > 0).ToHashSet();
        var             existing    = await _db.Set<CORIndToDepartment>()
            .Where(l => l.DepartmentId == departmentId)
            .ToListAsync(cancellationToken);

        // Remove rows the administrator no longer wants.
        var             removed     = existing.Where(l => !wanted.Contains(l.IndId)).ToList();
        // Diff example: existing links for 5 and 9 with wanted {5, 7} give removed = the link for
        // 9 and added = [7]. Every existing row for an unwanted id is removed, including repeated
        // rows.
        HashSet<int>    present     = existing.Select(l => l.IndId).ToHashSet();
        var             added       = wanted.Where(id => !present.Contains(id)).ToList();

        if (added.Count > 0)
        {
            // Maintenance-screen writes name existing ids — never trust a client-supplied one.
            List<int>   knownIds    = await _db.Set<CORInd>().AsNoTracking()
                .Where(i => added.Contains(i.Id))
                .Select(i => i.Id)
                .ToListAsync(cancellationToken);
            // Example: added [7, 12] with only 7 in CORInd gives unknown [12], and the call throws
            // before anything is staged.
            List<int>   unknown     = added.Except(knownIds).ToList();

            if (unknown.Count > 0)
            {
                throw new AttainException($"Unknown individual id(s): {string.Join(", ", unknown)}.");
            }

            // FirstOrDefaultAsync yields 0 when no role has exactly the Viewer mask, which the
            // check below relies on.
            int viewerRoleId = await _db.Set<SECRole>().AsNoTracking()
                .Where(r => r.Mask == Attain.Contract.Enums.Role.Viewer)
                .Select(r => r.Id)
                .FirstOrDefaultAsync(cancellationToken);

            // Without a Viewer role row, fail clearly instead of inserting a link.
            if (viewerRoleId == 0)
            {
                throw new AttainException("The Viewer role is not configured; department members cannot be linked.");
            }

            // Each new link gets the Viewer role and LinkTypeId 0; removals are staged afterwards,
            // and both commit in the same save.
            _db.Set<CORIndToDepartment>().AddRange(added.Select(id => new CORIndToDepartment
            {
                DepartmentId    = departmentId,
                IndId           = id,
                RoleId          = viewerRoleId,
                LinkTypeId      = 0
            }));
        }

        if (removed.Count > 0)
        {
            _db.Set<CORIndToDepartment>().RemoveRange(removed);
        }

        // When the wanted set already matches, no save runs, but the department is still re-read
        // and returned.
        if (added.Count > 0 || removed.Count > 0)
        {
            await _db.SaveChangesAsync(cancellationToken);
        }

        return await GetDepartmentAsync(departmentId, cancellationToken);
    }

    private async Task<DepartmentModel> GetDepartmentAsync(int id, CancellationToken cancellationToken)
    {
        // This throws when the id has no row, so callers always get a populated model.
        return await Departments().FirstOrDefaultAsync(d => d.Id == id, cancellationToken)
               ?? throw new AttainException($"Department #{id} not found.");
    }

    private IQueryable<DepartmentModel> Departments()
    {
        // MemberCount counts distinct individual ids, so repeated link rows for one person count
        // once.
        return _db.Set<CORDepartment>()
            .AsNoTracking()
            .Select(d => new DepartmentModel
            {
                Id          = d.Id,
                Title       = d.Title,
                Active      = d.Active,
                MemberCount = _db.Set<CORIndToDepartment>()
                    .Where(l => l.DepartmentId == d.Id)
                    .Select(l => l.IndId)
                    .Distinct()
                    .Count()
            });
    }

    private void Guard()
    {
        // Every public method calls this before any database access, so the feature check covers
        // each read and write.
        AccountContext.Service.ValidateFeature((int)Attain.Contract.Enums.FeatureType.SiteAdministrationEnabled);
    }
}
