using Attain.Core.Contract;
using Attain.Contract.Models;
using Attain.Storage.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Attain.Module.Hub.Core;

/// <summary>
/// This is a plug-in system to handle Hub communication to any Contract
/// Services.  These plug-ins can allow for the exchange of data
/// between services.  Additionally allow for the creation of a 
/// Hub Source Section containing the details for a Hub Source.
/// </summary>
public interface IHubPluginService : ICoreService, IServiceWithCache
{
    /// <summary>
    /// Source ID for this module
    /// </summary>
    string SourceRef { get; }

    /// <summary>
    /// Determines if this plugin can handle the specified link.
    /// </summary>
    /// <param name="link">The URL to evaluate.</param>
    /// <returns>True if the plugin supports the link, otherwise false.</returns>
    /// <remarks>
    /// This method analyzes the provided URL and determines if it matches resources
    /// associated with the plugin's corresponding Contract Service. 
    /// For example, a plugin for an Offeror Service might check if the link 
    /// corresponds to an Offeror resource exposed by that service.
    /// </remarks>
    bool CanHandle(string link);

    /// <summary>
    /// Gets a Hub Source Section configured with Hub information 
    /// for a object from the Contract Service the plugin is handling.  
    /// </summary>
    /// <returns>
    /// Hub Source Section containing HubObjectItemAction list 
    /// configured for the Contract Service.
    /// </returns>
    HubSourceSectionModel GetSourceSection();

    /// <summary>
    /// Gets a Hub Source Section configured with Hub information and
    /// Hub Object Items for the Contract Service where the achievement
    /// ID is linked.  
    /// </summary>
    /// <returns>
    /// Hub Source Section containing HubObjectItemAction list 
    /// configured for the Contract Service.
    /// </returns>
    HubSourceSectionModel GetSourceSectionWithObjectItems(int achId);

    /// <summary>
    /// Finds the linked Hub Object Items for the Contract Service the plugin is handling.  
    /// </summary>
    /// <param name="achId">
    /// PK of Achievement to use for lookup for this plugin.
    /// </param>
    IList<HubObjectItemModel> GetObjectItems(int achId);

    /// <summary>
    /// Creates a Hub object within the Contract Service the plugin is handling.  
    /// </summary>
    /// <param name="model">Hub Source Section Data</param>
    /// <returns>
    /// Hub object to return the data mapped to
    /// the Hub Object Items e.g. ID, and ModifiedAt.
    /// </returns>
    HubObjectItemModel CreateObject(HubObjectItemModel model);

    /// <summary>
    /// Asynchronously creates a Hub object within the Contract Service the plugin is handling.  
    /// </summary>
    /// <param name="model">Hub Source Section Data</param>
    /// <returns>
    /// Task of Hub object to return the data mapped to
    /// the Hub Object Items e.g. ID, and ModifiedAt.
    /// </returns>
    Task<HubObjectItemModel> CreateObjectAsync(HubObjectItemModel model);

    /// <summary>
    /// Updates an existing Hub object within the Contract Service the plugin is handling.  
    /// </summary>
    /// <param name="model">Hub Source Section Data</param>
    /// <returns>
    /// Hub object to return the data mapped to
    /// the Hub Object Items e.g. ID, and ModifiedAt.
    /// </returns>
    HubObjectItemModel UpdateObject(HubObjectItemModel model);

    /// <summary>
    /// Asynchronously updates an existing Hub object within the Contract Service the plugin is handling.  
    /// </summary>
    /// <param name="model">Hub Source Section Data</param>
    /// <returns>
    /// Task of Hub object to return the data mapped to
    /// the Hub Object Items e.g. ID, and ModifiedAt.
    /// </returns>
    Task<HubObjectItemModel> UpdateObjectAsync(HubObjectItemModel model);

    /// <summary>
    /// Synchronizes all Hub objects (each has a link to an Hub item) within the 
    /// Contract Service the plugin is handling.
    /// </summary>
    /// <returns>
    /// List of Update Status containing Source Section Data 
    /// with the Before/After states
    /// </returns>
    /// <remarks>
    /// This implemented for the code created for SAM.gov, and it would not 
    /// working in the future for the code repository.
    /// </remarks>
    IEnumerable<UpdateModel<HubObjectItemModel>> Synchronize();

    /// <summary>
    /// Asynchronously synchronizes all Hub objects 
    /// (each has a link to an Hub item) 
    /// within the Contract Service the plugin is handling.
    /// </summary>
    /// <returns>
    /// List of Update Status containing Source Section Data 
    /// with the Before/After states
    /// </returns>
    /// <remarks>
    /// This implemented for the code created for SAM.gov, and it would not 
    /// working in the future for the code repository.
    /// </remarks>
    Task<IEnumerable<UpdateModel<HubObjectItemModel>>> SynchronizeAsync();

    /// <summary>
    /// Synchronizes the specified Hub object with linked Hub Source Section
    /// on the Contract Service the plugin is handling.
    /// </summary>
    /// <param name="id">Hub object ID</param>
    /// <returns>
    /// Update Status containing Source Section Data 
    /// with the Before/After states
    /// </returns>
    /// <remarks>
    /// This implemented for the code created for SAM.gov, and it would not 
    /// working in the future for the code repository.
    /// </remarks>
    UpdateModel<HubObjectItemModel>? Synchronize(int id);

    /// <summary>
    /// Asynchronously synchronizes the specified Hub object with linked 
    /// Hub Source Section  on the Contract Service the plugin is handling.
    /// </summary>
    /// <param name="id">Hub object ID</param>
    /// <returns>
    /// Task of Update Status containing Source Section Data 
    /// with the Before/After states
    /// </returns>
    /// <remarks>
    /// This implemented for the code created for SAM.gov, and it would not 
    /// working in the future for the code repository.
    /// </remarks>
    Task<UpdateModel<HubObjectItemModel>?> SynchronizeAsync(int id);

    /// <summary>
    /// Gets the historical revision changes for a specific Hub object
    /// </summary>
    /// <param name="id">Hub object ID</param>
    /// <returns>List of Hub Object States ordered descending</returns>
    ICollection<HubObjectHistoryModel> GetHistory(int id);

    HubObjectItemModel AttachmentHistoryToHubObjectItemModel(CORAttachmentHistory corAtt);
}
