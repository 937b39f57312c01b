/*
 * Gathers the admin service contracts behind one interface, so a caller holding an IAdminServices
 * reaches each area, such as saved filter favorites, CSV loading, storage seeding, logs, usage,
 * activity, site information and jobs, through a read-only property.
 */
namespace Attain.Core
{
    public interface IAdminServices
    {
        #region Properties

        Admin.IFilterFavoritesAdminService FilterFavorites { get; }
        Admin.ILoadAchievementsAdminService LoadAchievements { get; }
        Admin.ILoadIndividualsAdminService LoadIndividuals { get; }
        Admin.IStorageAdminService Storage { get; }
        Admin.ILogsAdminService Logs { get; }
        Admin.IUsageAdminService Usage { get; }
        Admin.IActivityAdminService Activity { get; }
        Admin.ISiteInfoAdminService SiteInfo { get; }

        Admin.IDepartmentsAdminService Departments { get; }
        Admin.IAlertsAdminService Alerts { get; }
        Admin.IPushAdminService Push { get; }
        Admin.IJobsAdminService Jobs { get; }
        Admin.IScimLogAdminService ScimLog { get; }

        #endregion
    }
}
