/*
 * Creates individuals and manager-to-individual links, and changes an individual's email, by
 * giving base.PostAsync a change-list builder and a performUpdate step that writes through Db. It
 * also answers whether someone is an open report of a manager. Change lists pair old and new
 * values under paths such as /Email, and an old Id of -1 makes each field compare against null.
 * Linking a role first creates the child individual through the IndModel overload, then stores the
 * link, so two SaveChangesAsync calls run in turn. The report check walks manager links depth
 * first, running one query per visited individual.
 */
using Microsoft.EntityFrameworkCore;

using Attain.Contract.Enums;
using Attain.Contract.Exceptions;
using Attain.Contract.Models;
using Attain.Core.Contract.Utility;
using Attain.Storage.Entities;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Attain.Core.Utility
{
  /// <summary>
  /// This service is for <see cref="IndModel"/>s
  /// </summary>
  [Microsoft.Extensions.DependencyInjection.ServiceExportAttribute(typeof(IIndividualsUtilityService), typeof(Attain.Core.Contract.IUtilityService))]
  public partial class IndividualsUtilityService : UtilityService, IIndividualsUtilityService
  {
    /// <summary>
    /// Add new ind
    /// </summary>
    /// <param name="ind">Individual</param>
    /// <returns>Stored individual</returns>
    public async System.Threading.Tasks.Task<UpdateModel<IndModel>> PostAsync(IndModel ind)
    => await base.PostAsync(
      model: ind,
      queryableSet: null,
      getUpdateModel: () => UpdateModel.Create<IndModel>(
        method: this.GetModel,
        extractor: m => Normalize.Extract(model: m),
        getChanges: (oldModel) =>
        {
          IList<UpdateChangeModel> changes = new List<UpdateChangeModel>();

          // An old Id of exactly -1 is handled as a new record. Ids below -1 match neither branch
          // and reach the ArgumentException.
          if (oldModel.Id == -1) // POST request
          {
            UpdateChangeModel.Compare(old: null, @new: ind.FirstName, path: "/FirstName", ref changes);
            UpdateChangeModel.Compare(old: null, @new: ind.LastName, path: "/LastName", ref changes);
            UpdateChangeModel.Compare(old: null, @new: ind.Email, path: "/Email", ref changes);
            UpdateChangeModel.Compare(old: null, @new: ind.PhoneNumber, path: "/PhoneNumber", ref changes);
            UpdateChangeModel.Compare(old: null, @new: ind.IsDeleted, path: "/IsDeleted", ref changes);
            // Status is recorded only when it is present with an Id above 0. A null Status or an
            // Id of 0 leaves /Status out of the list.
            if ((ind.Status?.Id).GetValueOrDefault() > 0)
            UpdateChangeModel.Compare(old: null, @new: ind.Status.Id, path: "/Status", ref changes);
            return changes;
          }

          // Existing records, with Id 0 or above, get old-versus-new comparisons on the same paths
          // as the new-record branch.
          if (-1 < oldModel.Id)
          {
            UpdateChangeModel.Compare(old: oldModel.FirstName, @new: ind.FirstName, path: "/FirstName", ref changes);
            UpdateChangeModel.Compare(old: oldModel.LastName, @new: ind.LastName, path: "/LastName", ref changes);
            UpdateChangeModel.Compare(old: oldModel.Email, @new: ind.Email, path: "/Email", ref changes);
            UpdateChangeModel.Compare(old: oldModel.PhoneNumber, @new: ind.PhoneNumber, path: "/PhoneNumber", ref changes);
            UpdateChangeModel.Compare(old: oldModel.IsDeleted, @new: ind.IsDeleted, path: "/IsDeleted", ref changes);
            if ((ind.Status?.Id).GetValueOrDefault() > 0)
            UpdateChangeModel.Compare(old: oldModel.Status.Id, @new: ind.Status.Id, path: "/Status", ref changes);
            return changes;
          }

          throw new ArgumentException("Invalid Ind record");
        }
      ),
      onNotFound: null,
      performUpdate: async (model) =>
      {
        var entity = model.ToEntity();
        await this.Db.AddAsync(entity);
        await this.Db.SaveChangesAsync();
        // The returned copy keeps the caller's values but takes the Id the entity holds after
        // SaveChangesAsync.
        return model with { Id = entity.Id };
      },
      requestBy: ind.Requester
    );

    /// <summary>
    /// Ind roles POST handler
    /// </summary>
    /// <param name="indToIndRole">Ind to Ind role model</param>
    /// <returns>Update result</returns>
    public async System.Threading.Tasks.Task<UpdateModel<IndToIndRoleModel>> PostAsync(IndToIndRoleModel indToIndRole)
    => await base.PostAsync(
      model: indToIndRole.Child,
      getChanges: (model) =>
      {
        IList<UpdateChangeModel> changes = new List<UpdateChangeModel>();

        // All three values are recorded as new, and the role mask is stored as an int.
        UpdateChangeModel.Compare(old: null, @new: indToIndRole.Parent.Id, path: "/ParentId", ref changes);
        UpdateChangeModel.Compare(old: null, @new: indToIndRole.Child.Id, path: "/ChildId", ref changes);
        UpdateChangeModel.Compare(old: null, @new: (int)indToIndRole.Role.Mask, path: "/Role", ref changes);

        return changes;
      }
    ,
      queryableSet: null,
      getUpdateModel: () => UpdateModel.Create<IndToIndRoleModel>(
        method: this.GetModel,
        extractor: (m) => Normalize.Extract(model: m),
        getChanges: (oldModel) =>
        {
          IList<UpdateChangeModel> changes = new List<UpdateChangeModel>();

          UpdateChangeModel.Compare(old: oldModel.Parent.Id, @new: indToIndRole.Parent.Id, path: "/ParentId", ref changes);
          UpdateChangeModel.Compare(old: oldModel.Child.Id, @new: indToIndRole.Child.Id, path: "/ChildId", ref changes);
          UpdateChangeModel.Compare(old: oldModel.Role.Mask, @new: indToIndRole.Role.Mask, path: "/Role", ref changes);

          return changes;
        }
      ),
      onNotFound: null,
      performUpdate: async (model) =>
      {
        // The child individual is created first through the IndModel overload, which runs its own
        // SaveChangesAsync before the link is added. Its returned Id becomes the link's ChildId.
        var modelWithId = await this.PostAsync(model.Child);

        var entity = model.ToEntity();
        // ParentId is taken straight from the input, while ChildId uses the id just given to the
        // new child.
        entity.ParentId = model.Parent.Id;
        entity.ChildId = modelWithId.Model.Id;

        await this.Db.AddAsync(entity);
        await this.Db.SaveChangesAsync();

        // Parent is reloaded through GetModel from the stored ParentId instead of being echoed
        // from the input, and ThrowIfDefault is applied to that result.
        return model with
        {
          Child = model.Child with { Id = entity.ChildId },
          Parent = ((await this.GetModel(entity.ParentId)).Value?.Model).ThrowIfDefault(nameof(IndToIndRoleModel.Parent)),
          Id = entity.Id
        };
      },
      requestBy: indToIndRole.Requester
    );

    /// <summary>
    /// Set email for a person
    /// </summary>
    /// <param name="ind">Ind with email set</param>
    /// <returns>Update result</returns>
    public async System.Threading.Tasks.Task<UpdateModel<IndModel>> SetEmailAsync(IndModel ind)
    => await base.PostAsync(
      model: ind ?? throw new ArgumentNullException(nameof(ind), message: "No email was provided"),
      queryableSet: this.GetIQ(),
      getUpdateModel: () => UpdateModel.Create<IndModel>(
        method: this.GetModel,
        extractor: m => Normalize.Extract(model: m),
        getChanges: (oldModel) =>
        {
          IList<UpdateChangeModel> changes = new List<UpdateChangeModel>();

          // Only records with Id 0 or above pass, and only /Email can appear in the change list.
          // Any other id throws.
          if (-1 < oldModel.Id)
          {
            UpdateChangeModel.Compare(old: oldModel.Email, @new: ind.Email, path: "/Email", ref changes);
            return changes;
          }

          throw new ArgumentException("Invalid Parent or Child records");
        }
      ),
      onNotFound: null,
      performUpdate: async (model) =>
      {
        // Unlike the create handlers, no AddAsync is called here. The row loaded by Id is passed
        // to ToEntity, and SaveChangesAsync then persists it.
        var entity = await this.Db.CORInds.Where(x => x.Id == model.Id).SingleOrDefaultAsync();
        entity = model.ToEntity(entity);
        await this.Db.SaveChangesAsync();

        // The with-expression returns a copy of the input model and keeps the caller's values.
        return model with { };
      },
      requestBy: ind.Requester
    );

    /// <summary>
    /// Works with Ind (CORInd)
    /// </summary>
    /// <param name="managerId">Manager id to check if an individual is available for the given manager</param>
    /// <param name="id">Individual id to check if an individual is available for the given manager</param>
    /// <returns>true or false</returns>
    public async System.Threading.Tasks.Task<bool> IsOpenReportAsync(int? managerId, int id)
    {
      // A null or non-positive manager id returns false without querying.
      if (managerId == null) return false;
      if (!managerId.HasValue || managerId <= 0) return false;

      // The one-argument overload supplies the report ids under the manager. The result is true
      // only when id is among them.
      var allReportsIds = await this.GetReportsRecursivelyAsync(managerId.Value);

      var result = allReportsIds.Any(x => x == id);
      return result;
    }

    /// <summary>
    /// Appends to allReportsIds the open individuals reporting to managerId, directly or through
    /// other open reports, depth first. For example, if 1 manages 2 and 3 and 2 manages 4, a call
    /// with 1 adds 2 and 3, then recurses into 2 and adds 4, giving [2, 3, 4].
    /// </summary>
    public async System.Threading.Tasks.Task GetReportsRecursivelyAsync(int managerId, List<int> allReportsIds)
    {
      // A link counts only when its role mask has the Individual flag and the child's status is
      // Open. Recursion follows only the returned ids, so a closed report is skipped together with
      // everyone below them.
      var directReportIds = await this.Db.Set<CORIndToInd>()
        .Include(x => x.Role)
        .Include(x => x.Child)
        .ThenInclude(c => c.Status)
        .Where(link => link.ParentId == managerId && link.Role.Mask.HasFlag(Role.Individual) && link.Child.Status.Open)
        .Select(link => link.ChildId)
        .ToListAsync();

      if (directReportIds.Any())
      {
        allReportsIds.AddRange(directReportIds);

        foreach (var id in directReportIds)
        {
          // Someone reachable through several managers is added once per path, so the list can
          // hold the same id more than once.
          await this.GetReportsRecursivelyAsync(id, allReportsIds);
        }
      }
    }
  }
}
