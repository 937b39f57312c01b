using Attain.Contract.Models;

/// <summary>
/// Dynamic list filter criteria for active SecondaryProgress page.
/// </summary>
public class FilterSecondaryActiveOptionsModel
{

    /// <summary>
    /// A distinct list of the active Achievements options query returns per active Secondary page data 
    /// that are filtered by: user's assigned Achievements, active page mode selections, id's passed in 
    /// used for displaying in dynamic lists/tables
    /// </summary>
    public int[]? SecondaryActiveOptionsIds { get; set; }

    /// <summary>
    /// A comprehensive list of id's that represent the 5 type lists that the active Achievements options query returns per active Secondary page data
    /// for Approval type list
    /// 1,2,7
    /// for Late
    /// 3,11,12
    /// for Due
    /// 4
    /// for Recently
    /// 5
    /// for Upcoming it contains possible list id's
    /// 6,7,8,9,10
    /// </summary>
    public int[]? SecondaryActiveTypesIds { get; set; }

    /// <summary>
    /// A distinct list of the active Achievements owners query returns per active Secondary page data 
    /// that are filtered by: user's assigned Achievements, active page mode selections, id's passed in 
    /// user for displaying in dynamic lists/tables
    /// </summary>
    public IndBasicModel[]? SecondaryActiveOwners { get; set; }

    /// <summary>
    /// A distinct list of the active Achievements priorities query returns per active Secondary page data 
    /// that are filtered by: user's assigned Achievements, active page mode selections, id's passed in 
    /// user for displaying in dynamic lists/tables
    /// </summary>
    public IdTitleModel[]? SecondaryActivePriorities { get; set; }
}
