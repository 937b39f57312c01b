/*
 * Declares synchronous reads and an update of system settings, site settings and single settings
 * by id, plus async listing, adding and removing of peer access entries.
 */
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Storage.Contract.Entities;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Attain.Core.Services
{
    public interface ISettingsService: ICoreService, IServiceWithCache
    {
        SystemSettingModel GetSetting(int id);
        void UpdateSetting(SystemSettingModel setting);

        SystemSettingsModel GetSystemSettings();

        /// <summary>
        /// coreSettingsOnly defaults to false.
        /// </summary>
        SiteSettingsModel GetSiteSettings(bool coreSettingsOnly=false);

        //Peer Access
        Task<ICollection<SecPeerAccessItemModel>> GetPeerAccessAsync();
        Task<bool> AddPeerAccessAsync(SecPeerAccessItemModel item);
        Task<bool> RemovePeerAccessAsync(int id);
    }
}
