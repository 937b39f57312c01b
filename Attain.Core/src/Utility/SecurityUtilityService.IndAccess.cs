namespace Attain.Core.Utility;

using Attain.Core.Contract.Utility;
using Microsoft.EntityFrameworkCore;
using System.Linq;

public partial class SecurityUtilityService : UtilityService, ISecurityUtilityService
{
    /// <summary>
    /// Whether the current account may see any of the given individuals: administrators always, anyone
    /// else when one of them is in the individuals list that the security filter leaves to the account
    /// (the individuals counterpart of HasAccessToAchievement; IndividualsUtilityService.GetInd checks it).
    /// </summary>
    [Contract.Aspects.LogBefore("check access to individuals for specified identifiers")]
    public bool HasAccessToIndividual(params int[] indIds)
    {
        if (AccountContext.Current.IsAdmin)
        {
            return true;
        }

        if (indIds == null || indIds.Length == 0)
        {
            return false;
        }

        var listQuery = PrepareIndListBaseQuery(null, false);
        var query = $@"{listQuery}
SELECT COUNT(*) FROM FilteredList WHERE IndId IN ({string.Join(",", indIds)})";

        return Db.Database.SqlQueryRaw<int>(query).AsEnumerable().First() > 0;
    }
}
