/*
 * Hands out the admin services by their interface: every export with the contract IAdminService
 * (ServiceExport(typeof(IXAdminService), typeof(IAdminService))), like CoreServices.
 */
using Attain.Core.Contract;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;

namespace Attain.Core
{
    /// <summary>
    /// Each IAdminService export is filed under its InterfacedType and the lazy wrapper itself is
    /// stored, so creating a service waits until one of the properties below asks for it.
    /// </summary>
    [Export(typeof(IAdminServices))]
    public class AdminServices
        : IAdminServices
    {
        private Dictionary<Type, LazyWithMeta<IAdminService>> _adminServices;

        public AdminServices(IEnumerable<LazyWithMeta<IAdminService>> adminServices)
        {
            _adminServices = new Dictionary<Type, LazyWithMeta<IAdminService>>();
            foreach (var d in adminServices)
            {
                var type = d.InterfacedType;
                // If two exports report the same interface type, the first one enumerated is kept
                // and later ones are silently skipped, so enumeration order decides which
                // implementation wins.
                if (!_adminServices.ContainsKey(type))
                    _adminServices.Add(type, d);
            }
        }

        private TService Using<TService>()
            where TService : IAdminService
        {
            // Throws KeyNotFoundException when no export was registered for TService. Otherwise it
            // reads the stored wrapper's Value and casts it to the requested interface.
            return (TService)_adminServices[typeof(TService)].Value;
        }

        /// <summary>
        /// Every property goes through Using on each access. None of them keeps its result in a
        /// field here.
        /// </summary>
        public Admin.IFilterFavoritesAdminService FilterFavorites => Using<Admin.IFilterFavoritesAdminService>();
        public Admin.ILoadAchievementsAdminService LoadAchievements => Using<Admin.ILoadAchievementsAdminService>();
        public Admin.ILoadIndividualsAdminService LoadIndividuals => Using<Admin.ILoadIndividualsAdminService>();
        public Admin.IStorageAdminService Storage => Using<Admin.IStorageAdminService>();
        public Admin.ILogsAdminService Logs => Using<Admin.ILogsAdminService>();
        public Admin.IUsageAdminService Usage => Using<Admin.IUsageAdminService>();
        public Admin.IActivityAdminService Activity => Using<Admin.IActivityAdminService>();
        public Admin.ISiteInfoAdminService SiteInfo => Using<Admin.ISiteInfoAdminService>();

        public Admin.IDepartmentsAdminService Departments => Using<Admin.IDepartmentsAdminService>();
        public Admin.IAlertsAdminService Alerts => Using<Admin.IAlertsAdminService>();
        public Admin.IPushAdminService Push => Using<Admin.IPushAdminService>();
        public Admin.IJobsAdminService Jobs => Using<Admin.IJobsAdminService>();
        public Admin.IScimLogAdminService ScimLog => Using<Admin.IScimLogAdminService>();
    }
}
