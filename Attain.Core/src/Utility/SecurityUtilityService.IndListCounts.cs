
/*
 * Supplies the individual list's secondary filter count query, runs a raw integer count query, and
 * resolves the security settings for an item. Role 1 gets every permission flag set directly, and
 * any other role is resolved by GetSecuritySettingsInternal; both paths are logged and timed.
 */
using Attain.Contract;
using Attain.Contract.Enums;
using Attain.Contract.Misc;
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Misc;
using Attain.Core.Contract.Utility;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.Linq;


namespace Attain.Core.Utility
{
    public partial class SecurityUtilityService
    {

        public string IndSecondaryFilterQuery(FilterModel filter)
        {
            var baseQuery = PrepareIndListBaseQuery(filter, true);

            // Appends a COUNT over FilteredList to the base query, leaving the @joins and
            // @condition tokens in the returned text as written.
            var result = @"" + baseQuery + @"
SELECT COUNT(*)
FROM FilteredList list
JOIN CORInd i ON i.Id = list.IndId
@joins
WHERE ManagerRank = 1 AND @condition";


            return result;
        }


        public int SecondaryFilterCount(string query)
        {
            // Runs the text as-is and returns the first value; First throws if the query returns
            // no rows.
            return Db.Database.SqlQueryRaw<int>(query).AsEnumerable().First();
        }

        #region MEC Security Settings 

        public SecuritySettingsModel GetSecuritySettings(int id, string type)
        {
            string loggedInAccount = "Requested to get security settings for item Id=" + id + ", Type=" + (type ?? "") + ".";
            Log.Info(loggedInAccount);

            var sw = new Stopwatch();
            sw.Start();

            SecuritySettingsModel securitySettingsModel = new SecuritySettingsModel();
            // Role 1 skips the internal lookup entirely and gets every flag set to true.
            if (AccountContext.Current.RoleId == 1)
            {
                securitySettingsModel.CanViewAchievement = true;
                securitySettingsModel.IsAdmin = true;
                securitySettingsModel.CanAddNotes = true;
                securitySettingsModel.CanEditAchievement = true;
                securitySettingsModel.CanEditIndividual = true;
                securitySettingsModel.CanEditSecurity = true;
                securitySettingsModel.CanLinkAchToAch = true;
                securitySettingsModel.CanLinkThisAchUpToOtherAch = true;
                securitySettingsModel.CanLinkOtherAchUpToThisAch = true;
                securitySettingsModel.CanSeeIndAttachments = true;
            }
            else
            {
                securitySettingsModel = GetSecuritySettingsInternal(id, type);
            }

            sw.Stop();
            // Logs the elapsed time for either branch, since the stopwatch spans both.
            this.Log.TraceApi(this.GetType().Name, Utils.GetMethodName(), sw.Elapsed);
            return securitySettingsModel;
        }

        #endregion



    }
}
