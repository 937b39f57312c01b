using Attain.Core.Contract;
using Attain.Contract.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Attain.Module.Hub.Core.Services;

/// <summary>
/// Contract Service for Hub objects
/// </summary>
/// <remarks>
/// This implemented the default create, update, and delete methods
/// plus adds three new methods to handle Hub object processing.
/// </remarks>
public interface IHubObjectService : ICoreService, IServiceWithCache
{
    /// <summary>
    /// Asynchronously gets Source Section Data with Hub Object Items from the associated Hub Source Module
    /// </summary>
    /// <param name="achId"></param>
    /// <returns></returns>
    Task<IList<HubSourceSectionModel>> GetSectionsWithDataAsync(int achId);
    
    /// <summary>
    /// Asynchronously gets a default Hub object model for the specified source reference
    /// </summary>
    /// <param name="sourceRef">Hub object source type e.g. SAMw, SAMf</param>
    /// <returns></returns>
    Task<HubObjectItemModel> DefaultAsync(string sourceRef);
    
    /// <summary>
    /// Asynchronously creates a new Hub object
    /// </summary>
    /// <param name="model">Hub Object Item Data from Integrated System</param>
    /// <returns>Result of Operation for Save</returns>
    Task<HubObjectItemModel> CreateAsync(HubObjectItemModel model);
    
    /// <summary>
    /// Asynchronously updates a Hub object
    /// </summary>
    /// <param name="model">Hub Object Item Data from Integrated System</param>
    /// <returns>Result of Operation for Save</returns>
    Task<HubObjectItemModel> UpdateAsync(HubObjectItemModel model);

    /// <summary>
    /// Asynchronously synchronizes a Hub object with its linked Hub object from Integrated System
    /// </summary>
    /// <param name="id">PK of Hub Object to update</param>
    /// <param name="sourceRef">Hub Object Source Type e.g. 'SAMw', 'SAMf'</param>
    /// <returns>Result of Synchronization for Update</returns>
    /// <remarks>
    /// This method uses the object's sourceRef to determine the Hub service, 
    /// pulls the current data from the Integrated System, updates the Hub object, and returns the result.
    /// </remarks>
    Task<UpdateModel<HubObjectItemModel>?> SynchronizeAsync(int id, string sourceRef);
    
    /// <summary>
    /// Asynchronously synchronizes all Hub objects with their linked Integrated System Hub objects
    /// </summary>
    /// <returns>List of Results of Operations for Synchronization</returns>
    /// <remarks>
    /// This method retrieves all Hub objects for Hub Integration Systems and syncs them with their respective Hub objects.
    /// </remarks>
    Task<IEnumerable<UpdateModel<HubObjectItemModel>>> SynchronizeAsync();

    /// <summary>
    /// Asynchronously gets the historical revision changes for a specific Hub object
    /// </summary>
    /// <param name="id">Hub object ID</param>
    /// <param name="sourceRef">Hub object source type e.g. SAMw, SAMf</param>
    /// <returns>List of Hub Object States ordered descending</returns>
    Task<ICollection<HubObjectHistoryModel>> GetHistoryAsync(int id, string sourceRef);

    /// <summary>
    /// Asynchronously gets a list of Hub actions available for a specific Hub object
    /// </summary>
    /// <param name="id">Hub object ID</param>
    /// <returns>List of Hub object action types</returns>
    Task<HubObjectActionDictionaryModel> GetObjectActionsAvailableAsync(int id);

    /// <summary>
    /// Asynchronously links an existing Hub object to a Hub action
    /// </summary>
    /// <param name="id">Hub action ID</param>
    /// <param name="itemId">Hub object ID</param>
    /// <returns>Linked Hub object action model</returns>
    Task<HubObjectActionModel> LinkObjectToActionAsync(int id, int itemId);

    /// <summary>
    /// Asynchronously unlinks a Hub object from a Hub action
    /// </summary>
    /// <param name="id">Hub action ID</param>
    /// <param name="itemId">Hub object ID</param>
    /// <returns>True, if the Hub object is successfully unlinked; otherwise, false</returns>
    Task<bool> UnlinkObjectFromActionAsync(int id, int itemId);
}
