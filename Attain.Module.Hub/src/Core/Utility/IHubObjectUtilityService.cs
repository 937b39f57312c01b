using Attain.Core.Contract;
using Attain.Contract.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Attain.Module.Hub.Core.Utility;

/// <summary>
/// Utility Service for Hub objects as intermediary 
/// between Contract and Business Services
/// </summary>
/// <remarks>
/// This implemented the default create, update, and delete methods
/// plus adds three new methods to handle Hub object processing.
/// </remarks>
public interface IHubObjectUtilityService : IHubCoreUtilityService, IServiceWithCache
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
    /// <returns>Task of Result of Operation for Save</returns>
    Task<HubObjectItemModel> CreateAsync(HubObjectItemModel model);
    
    /// <summary>
    /// Asynchronously updates a Hub object
    /// </summary>
    /// <param name="model">Hub Object Item Data from Integrated System</param>
    /// <returns>Task of Result of Operation for Save</returns>
    Task<HubObjectItemModel> UpdateAsync(HubObjectItemModel model);

    /// <summary>
    /// Asynchronously synchronizes a Hub object with its linked Hub object from Integrated System
    /// </summary>
    /// <param name="id">PK of Hub Object to update</param>
    /// <param name="sourceRef">Hub Object Source Type e.g. 'SAMw', 'SAMf'</param>
    /// <returns>Task of Result of Synchronization for Update</returns>
    /// <remarks>
    /// This method uses the object's sourceRef to determine the Hub service, 
    /// pulls the current data from the Integrated System, updates the Hub object, and returns the result.
    /// </remarks>
    Task<UpdateModel<HubObjectItemModel>?> SynchronizeAsync(int id, string sourceRef);
    
    /// <summary>
    /// Asynchronously synchronizes all Hub objects with their linked Integrated System Hub objects
    /// </summary>
    /// <returns>Task of List of Results of Operation for Synchronization</returns>
    /// <remarks>
    /// This method retrieves all Hub objects and syncs them with their respective Hub Integration Systems.
    /// The call retains the list details and result summary for Hub object synchronizations.
    /// </remarks>
    Task<IEnumerable<UpdateModel<HubObjectItemModel>>> SynchronizeAsync();
    
    /// <summary>
    /// Asynchronously gets the historical revision changes for a specific Hub object
    /// </summary>
    /// <param name="id">Hub object ID</param>
    /// <param name="sourceRef">Hub object source type e.g. SAMw, SAMf</param>
    /// <returns>Task of List of Hub Object States ordered descending</returns>
    Task<ICollection<HubObjectHistoryModel>> GetHistoryAsync(int id, string sourceRef);

    /// <summary>
    /// Asynchronously gets a list of Hub actions available for a specific Hub object
    /// </summary>
    /// <param name="id">Hub object ID</param>
    /// <returns>Task of List of Hub object action types</returns>
    Task<HubObjectActionDictionaryModel> GetObjectActionsAvailableAsync(int id);

    /// <summary>
    /// Asynchronously links an existing Hub object to a Hub action
    /// </summary>
    /// <param name="id">Hub action ID</param>
    /// <param name="itemId">Hub object ID</param>
    /// <returns>Task of Linked Hub object action model</returns>
    Task<HubObjectActionModel> LinkObjectToActionAsync(int id, int itemId);

    /// <summary>
    /// Asynchronously unlinks a Hub object from a Hub action
    /// </summary>
    /// <param name="id">Hub action ID</param>
    /// <param name="itemId">Hub object ID</param>
    /// <returns>Task of True, if the Hub object is successfully unlinked; otherwise, false</returns>
    Task<bool> UnlinkObjectFromActionAsync(int id, int itemId);

    /// <summary>
    /// Gets Source Section Data with Hub Object Items from the associated Hub Source Module
    /// </summary>
    /// <param name="achId"></param>
    /// <returns></returns>
    IList<HubSourceSectionModel> GetSectionsWithData(int achId);

    /// <summary>
    /// Gets a default Hub object model for the specified source reference
    /// </summary>
    /// <param name="sourceRef">Hub object source type e.g. SAMw, SAMf</param>
    /// <returns></returns>
    HubObjectItemModel Default(string sourceRef);

    /// <summary>
    /// Creates a new Hub object
    /// </summary>
    /// <param name="model">Hub Object Item Data from Integrated System</param>
    /// <returns>Result of Operation for Save</returns>
    HubObjectItemModel Create(HubObjectItemModel model);

    /// <summary>
    /// Updates a Hub object
    /// </summary>
    /// <param name="model">Hub Object Item Data from Integrated System</param>
    /// <returns>Result of Operation for Save</returns>
    HubObjectItemModel Update(HubObjectItemModel model);

    /// <summary>
    /// Synchronizes a Hub object with its linked Hub object from Integrated System
    /// </summary>
    /// <param name="id">PK of Hub Object to update</param>
    /// <param name="sourceRef">Hub Object Source Type e.g. 'SAMw', 'SAMf'</param>
    /// <returns>Result of Operation for Update</returns>
    /// <remarks>
    /// This method uses the object's sourceRef to determine the Hub service, 
    /// pulls the current data from the Integrated System, updates the Hub object, and returns the result.
    /// </remarks>
    UpdateModel<HubObjectItemModel>? Synchronize(int id, string sourceRef);

    /// <summary>
    /// Synchronizes all Hub objects with their linked Integrated System Hub objects
    /// </summary>
    /// <returns>List of Results of Operation for Synchronization</returns>
    /// <remarks>
    /// This method retrieves all Hub objects and syncs them with their respective Hub Integration Systems.
    /// The call retains the list details and result summary for Hub object synchronizations.
    /// </remarks>
    IEnumerable<UpdateModel<HubObjectItemModel>> Synchronize();

    /// <summary>
    /// Gets the historical revision changes for a specific Hub object
    /// </summary>
    /// <param name="id">Hub object ID</param>
    /// <param name="sourceRef">Hub object source type e.g. SAMw, SAMf</param>
    /// <returns>List of Hub Object States ordered descending</returns>
    ICollection<HubObjectHistoryModel> GetHistory(int id, string sourceRef);

    /// <summary>
    /// Gets a list of Hub actions available for a specific Hub object
    /// </summary>
    /// <param name="id">Hub object ID</param>
    /// <returns>List of Hub object action types</returns>
    HubObjectActionDictionaryModel GetObjectActionsAvailable(int id);

    /// <summary>
    /// Links an existing Hub object to a Hub action
    /// </summary>
    /// <param name="id">Hub action ID</param>
    /// <param name="itemId">Hub object ID</param>
    /// <returns>Linked Hub object action model</returns>
    HubObjectActionModel LinkObjectToAction(int id, int itemId);

    /// <summary>
    /// Unlinks a Hub object from a Hub action
    /// </summary>
    /// <param name="id">Hub action ID</param>
    /// <param name="itemId">Hub object ID</param>
    /// <returns>True, if the Hub object is successfully unlinked; otherwise, false</returns>
    bool UnlinkObjectFromAction(int id, int itemId);
}
