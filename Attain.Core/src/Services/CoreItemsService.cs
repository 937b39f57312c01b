/*
 * Resolves achievements, individuals and organizations by a short type key ("ach", "ind", "org").
 * Single items and achievement and individual histories come from the matching Utility helper,
 * while organization history is read directly from COROrgHistory. Item types and statuses are
 * passed through to Utility.CoreItems. The history method merges all entries into one list sorted
 * newest first.
 */
using Attain.Core.Contract.Services;
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Configuration;
using Attain.Core.Contract.Aspects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Attain.Storage.Entities;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.EntityFrameworkCore;

namespace Attain.Core.Services
{
  /// <summary>
  /// Service providing common data item operations.
  /// </summary>
  [ServiceFilter, ServiceExport(typeof(ICoreItemsService), typeof(ICoreService), DependencyScope.Scoped)]
  public class CoreItemsService : CoreService, ICoreItemsService
  {
    public CoreItemsService(CoreDependencies coreDependencies) : base(coreDependencies) { }

    /// <inheritdoc/>
    [LogBefore("get core item")]
    public async Task<CoreItemModel> GetCoreItemAsync(int id, string type)
    {
      CoreItemModel item = null;
      // Matching here is exact and case-sensitive, so "Ach" or a null type reaches the
      // NotSupportedException, unlike the history method below, which lowercases the key.
      if (type == "ach")
      {
        item = await Utility.Achievements.GetAsync(id);
      }
      else if (type == "ind")
      {
        item = await Utility.Individuals.GetAsync(id);
      }
      else if (type == "org")
      {
        item = await Utility.Organizations.GetAsync(id);
      }
      else
      {
        throw new NotSupportedException("The given type does not exist.");
      }
      return item;
    }

    /// <inheritdoc/>
    [LogBefore("get history of core item #{id} of type '{type}'")]
    public async Task<ICollection<CoreItemHistoryModel>> GetCoreItemHistoryAsync(int id, string type)
    {
      var history = new List<CoreItemHistoryModel>();

      // type?.ToLower() yields null for a null type, which matches no branch and ends in the
      // NotSupportedException.
      if (type?.ToLower() == "ach")
      {
        var list = await Utility.Achievements.GetAchHistoryAsync(id, null);
        history = list.ToList();
      }else if (type?.ToLower() == "ind")
      {
        var list = await Utility.Individuals.GetIndHistoryAsync(id, false, null);
        history = list.ToList();
      }
      else if (type?.ToLower() == "org")
      {
        // Only rows not marked Hidden are read, filtered by the history row's own Id column
        // against the given id.
        var orgHistories = await Db.Set<COROrgHistory>()
          .Where(a => a.Hidden == false
            && a.Id == id)
          .ToListAsync();
        foreach (COROrgHistory hist in orgHistories)
        {
          // Each history row can expand into several models. The callback turns the modifying
          // account id into an individual's name through Db.GetIndNameByAccId, and a null result
          // adds nothing.
          var list = hist.ToModelCollection(modifiedBy => Db.GetIndNameByAccId(modifiedBy));
          if (list != null)
            history.AddRange(list);
        }
      }
      else
      {
        throw new NotSupportedException("Retrieving history is supported only for achievements, individuals or organizations.");
      }
      // Sorting happens after all branches, so entries from any source come out with the latest
      // ChangedAt first.
      return history
        .OrderByDescending(x => x.ChangedAt)
        .ToList();
    }

    /// <inheritdoc/>
    [LogBefore("get a list of item types of type '{types}'")]
    public async Task<ICollection<TypItemModel>> GetItemTypesAsync(String? types = null, bool includeDisabled = false)
    {
      return await Utility.CoreItems.GetItemTypesAsync(types, includeDisabled);
    }

    /// <inheritdoc/>
    [LogBefore("get a list of statuses of type '{types}'")]
    public async Task<ICollection<StaItemModel>> GetStatusesAsync(String? types = null, int? itemTypeId = null, bool includeDisabled = false, int? currentStatusId = null)
    {
      return await Utility.CoreItems.GetStatusesAsync(types, itemTypeId, includeDisabled, currentStatusId);
    }
  }
}
