/*
 * Declares creation, update, removal and lookup operations for indicator items under a parent
 * CORAch, mixing blocking calls with Task-returning ones.
 */
using Attain.Contract.Models;
using Attain.Storage.Entities;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Attain.Core.Contract.Utility;

public interface IIndicatorsUtilityService : IUtilityService, IServiceWithCache
{
    IndicatorItemModel AddIndicatorItem(CORAch parentAch, IndicatorItemModel indicator);

    /// <summary>
    /// Unlike CreateIndicatorItem, this takes only a nullable parent id and no CORAch entity.
    /// </summary>
    Task<IndicatorItemModel> CreateItemAsync(int? parentAchId, IndicatorItemModel indicator, bool autoSave = true);

    /// <summary>
    /// The CORAch entity and the parent id are both nullable, and autoSave defaults to true, so a
    /// caller must pass false to turn it off.
    /// </summary>
    IndicatorItemModel CreateIndicatorItem(CORAch? parentAch, int? parentAchId, IndicatorItemModel indicator, bool autoSave = true);

    Task<IndicatorItemModel> UpdateItemAsync(IndicatorItemModel indicator);

    IndicatorItemModel UpdateIndicatorItem(IndicatorItemModel indicator);

    void RemoveIndicatorItem(int achId, int indicatorId);

    Task<IndicatorModel> RemoveIndicatorAsync(int id, int achId, string checksum);

    Task<IList<NoteItemModel>> GetIndicatorNotes(int indicatorId);

    Task<IndicatorModel> GetIndicatorAsync(int id);
}
