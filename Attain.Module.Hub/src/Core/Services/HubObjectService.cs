/*
 * Exposes the Hub object operations as a scoped core service, forwarding each asynchronous call
 * unchanged to the injected Hub object utility service. The class adds no logic of its own. Its
 * attributes register it under the service interface and the core service contract, and give each
 * method a log message template whose placeholders name that method's parameters.
 */
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Configuration;
using Attain.Module.Hub.Core.Utility;
using Attain.Contract.Models;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Attain.Module.Hub.Core.Services;

[ServiceExport(typeof(IHubObjectService), typeof(ICoreService), DependencyScope.Scoped)]
[ServiceFilter]
public class HubObjectService : HubCoreService, IHubObjectService
{
    /// <summary>
    /// All results come from this utility service; changing behavior means changing it, not this
    /// class.
    /// </summary>
    private readonly IHubObjectUtilityService _hubObjectUtilityService;

    public HubObjectService(HubCoreDependencies dependencies, IHubObjectUtilityService hubObjectUtilityService)
        : base(dependencies)
    {
        _hubObjectUtilityService = hubObjectUtilityService;
    }

    /// <summary>
    /// Each method awaits the utility call rather than returning its task directly, so exceptions
    /// surface inside this method's frame.
    /// </summary>
    [LogBefore("get sections with data for achievement ID: {achId}")]
    public async Task<IList<HubSourceSectionModel>> GetSectionsWithDataAsync(int achId) =>
        await _hubObjectUtilityService.GetSectionsWithDataAsync(achId);

    [LogBefore("get default Hub object of type '{sourceRef}'")]
    public async Task<HubObjectItemModel> DefaultAsync(string sourceRef) =>
        await _hubObjectUtilityService.DefaultAsync(sourceRef);

    /// <summary>
    /// The template uses null-conditional fallbacks so a null model still yields a message, with
    /// "(unknown)" and 0 in place of missing values.
    /// </summary>
    [LogBefore("create a Hub object of type '{model?.SourceRef ?? \"(unknown)\"}' for achievement ID={model?.AchId ?? 0}")]
    public async Task<HubObjectItemModel> CreateAsync(HubObjectItemModel model) => 
        await _hubObjectUtilityService.CreateAsync(model);

    [LogBefore("update the Hub object ID={model?.Id ?? 0} of type '{model?.SourceRef ?? \"(unknown)\"}' for achievement ID={model?.AchId ?? 0}")]
    public async Task<HubObjectItemModel> UpdateAsync(HubObjectItemModel model) => 
        await _hubObjectUtilityService.UpdateAsync(model);

    /// <summary>
    /// Two SynchronizeAsync overloads exist: this one syncs a single object selected by ID and
    /// source type, and the next one syncs all objects.
    /// </summary>
    [LogBefore("synchronize Hub object ID={id} of type '{sourceRef}' with Integrated System")]
    public async Task<UpdateModel<HubObjectItemModel>?> SynchronizeAsync(int id, string sourceRef) =>
        await _hubObjectUtilityService.SynchronizeAsync(id, sourceRef);

    [LogBefore("synchronize all Hub objects with Integrated Systems")]
    public async Task<IEnumerable<UpdateModel<HubObjectItemModel>>> SynchronizeAsync() =>
        await _hubObjectUtilityService.SynchronizeAsync();

    [LogBefore("get history for Hub object ID={id} of type '{sourceRef}'")]
    public async Task<ICollection<HubObjectHistoryModel>> GetHistoryAsync(int id, string sourceRef) =>
        await _hubObjectUtilityService.GetHistoryAsync(id, sourceRef);

    [LogBefore("get Hub actions available for Hub object ID={id}")]
    public async Task<HubObjectActionDictionaryModel> GetObjectActionsAvailableAsync(int id) =>
        await _hubObjectUtilityService.GetObjectActionsAvailableAsync(id);

    /// <summary>
    /// Here id is the action and itemId the Hub object, the same order the unlink call uses.
    /// </summary>
    [LogBefore("link Hub action ID={id} to Hub object ID={itemId}")]
    public async Task<HubObjectActionModel> LinkObjectToActionAsync(int id, int itemId) =>
        await _hubObjectUtilityService.LinkObjectToActionAsync(id, itemId);

    [LogBefore("unlink Hub action ID={id} from Hub object ID={itemId}")]
    public async Task<bool> UnlinkObjectFromActionAsync(int id, int itemId) =>
        await _hubObjectUtilityService.UnlinkObjectFromActionAsync(id, itemId);
}
