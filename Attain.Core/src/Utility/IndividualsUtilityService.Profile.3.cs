/*
 * Resolves an account's rgraph layout mode by finding its account setting and matching the stored
 * value against a fixed list of two modes. When no setting exists, it falls back to the mode
 * flagged as default. The list is rebuilt on each call, so matching is done by InternalId. A
 * private helper builds a bonus item model.
 */
using Attain.Contract.Models;
using Attain.Core.Contract.Utility;
using Attain.Storage.Entities;

namespace Attain.Core.Utility;

///<summary>
/// Individuals Operations
///</summary>
public partial class IndividualsUtilityService : UtilityService, IIndividualsUtilityService
{
    #region Public Methods

    /// <summary>
    /// Get rgraph layout mode
    /// </summary>
    /// <param name="accId">account ID</param>
    public ModeModel GetRgraphLayoutMode(int accId)
    {
        // Check whether org has mode setting
        var accSetting = Db.Set<AccountSetting>().FirstOrDefault(s => s.InternalRef == "rgraph*layout-mode" && s.AccountId == accId);
        // Single throws if the stored Value matches no InternalId. For example, "rgraph*l1-items"
        // yields Id 2, and an account with no setting yields Id 1.
        return accSetting != null ? GetRgraphLayoutModes().Single(x => x.InternalId == accSetting.Value) : GetRgraphLayoutModes().Single(x => x.Default == true);
    }

    /// <summary>
    /// Get rgraph layout modes
    /// </summary>
    public ICollection<ModeModel> GetRgraphLayoutModes()
    {
        // A fresh list and fresh models are built per call, so a caller changing them doesn't
        // affect later calls.
        return
            [
                new ()
                {
                    // Exactly one entry has Default set to true, which the Single fallback in
                    // GetRgraphLayoutMode relies on.
                    Id = 1,
                    Title = "Individual Items",
                    InternalId = "rgraph*individual-items",
                    Active = true,
                    Default = true
                },
                new ()
                {
                    Id = 2,
                    Title = "L1 Items",
                    InternalId = "rgraph*l1-items",
                    Active = true,
                    Default = false
                }
            ];
    }

    #endregion Public Methods

    #region Private Methods

    /// <summary>
    /// Get bonus item
    /// </summary>
    /// <param name="id">bonus id</param>
    private BonusItemModel GetBonus(int id)
    {
        return new BonusItemModel
        {
            Id = 1,
            Title = "FY 2018 Total Bonus",
            Value = "",
        };
    }

    #endregion Private Methods
}
