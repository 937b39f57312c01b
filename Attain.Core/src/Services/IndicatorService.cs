/*
 * Forwards indicator create, update, removal and lookup calls to Utility.Indicators inside a
 * request-scoped service. Every method awaits one Utility.Indicators call and returns its result,
 * so ids, checksums and flags reach the utility layer exactly as the caller gave them.
 */
using Attain.Contract.Enums;
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Configuration;
using Attain.Core.Contract.Services;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Attain.Core.Services;

[ServiceExport(typeof(IIndicatorService), typeof(ICoreService), DependencyScope.RequestScoped), ServiceFilter]
public class IndicatorService(CoreDependencies coreDependencies) : CoreService(coreDependencies), IIndicatorService
{
    /// <summary>
    /// parentAchId is nullable and autoSave defaults to true; both pass through untouched, while
    /// the log message reads indicator.Title.
    /// </summary>
    [LogBefore("create indicator '{indicator.Title}' for achievement #{parentAchId}")]
    public async Task<IndicatorItemModel> CreateItemAsync(int? parentAchId, IndicatorItemModel indicator, bool autoSave = true)
    {
        return await Utility.Indicators.CreateItemAsync(parentAchId, indicator, autoSave);
    }

    /// <summary>
    /// The checksum travels with the two ids; this method neither computes nor compares it.
    /// </summary>
    [LogBefore("remove indicator #{id} from achievement #{achId}")]
    public async Task<IndicatorModel> RemoveIndicatorAsync(int id, int achId, string checksum)
    {
        return await Utility.Indicators.RemoveIndicatorAsync(id, achId, checksum);
    }

    [LogBefore("update indicator #{indicator.Id}")]
    public async Task<IndicatorItemModel> UpdateItemAsync(IndicatorItemModel indicator)
    {
        return await Utility.Indicators.UpdateItemAsync(indicator);
    }

    /// <summary>
    /// Utility.Indicators.GetIndicatorNotes has no Async suffix but is awaited here, so it returns
    /// an awaitable result.
    /// </summary>
    [LogBefore("get notes of indicator #{indicatorId}")]
    public async Task<IList<NoteItemModel>> GetIndicatorNotesAsync(int indicatorId)
    {
        return await Utility.Indicators.GetIndicatorNotes(indicatorId);
    }

    [LogBefore("get indicator #{id}")]
    public async Task<IndicatorModel> GetIndicatorAsync(int id)
    {
        return await Utility.Indicators.GetIndicatorAsync(id);
    }
}
