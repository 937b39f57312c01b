/*
 * Serves single system settings and the system and site setting groups under the singular Setting
 * route. Each call goes synchronously to Core.Settings. The read actions use Core?., so they yield
 * null instead of throwing when Core is null. The update action returns no body.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using System.Web;
using Attain.Contract.Models;
using Attain.Core.Contract;
using Asp.Versioning;
using Attain.Api.Configuration;
using Attain.Core.Contract.Configuration;
using Attain.Core.Jobs;
using Attain.Core;
using Attain.Core.Contract.Aspects;
using Attain.Module.Communication.Contract;
using Attain.Module.Communication.Models;
using Microsoft.Extensions.DependencyInjection;
using StackExchange.Redis;
using Attain.Contract;
using CsvHelper;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace Attain.Api.Controllers
{
    [Authorize]
    [ApiController]
    [Route("api/v{version:apiVersion}/[controller]")]
    [ApiVersion("7")]
    public class SettingController(ExportFactory<ICoreServices> coreServices, CoreDependencies coreDependencies) : AttainController(coreServices, coreDependencies)
    {
        [HttpGet("get")]
        [LogException("get setting #{id}")]
        public SystemSettingModel? GetSetting(int id)
        {
            // The result is null either when Core is null or when GetSetting itself returns null.
            var result = Core?.Settings.GetSetting(id);
            return result;
        }

        [HttpPost("update")]
        [LogException("update setting #{setting.Id} ({setting.InternalRef})")]
        public void UpdateSetting(SystemSettingModel setting)
        {
            // The posted model binds from the JSON body and is handed on as it is, without the
            // URL-decoding that SettingsController.UpdateSystemSetting applies.
            Core.Settings.UpdateSetting(setting);
        }

        [HttpGet("system")]
        [LogException("get system settings")]
        public SystemSettingsModel? GetSystemSettings()
        {
            var result = Core?.Settings.GetSystemSettings();
            return result;
        }

        [HttpGet("site")]
        [LogException("get site settings")]
        public SiteSettingsModel? GetSiteSettings()
        {
            // Passing coreSettingsOnly: false selects the site settings call's non-core-only form.
            var result = Core?.Settings.GetSiteSettings(coreSettingsOnly: false);
            return result;
        }
    }
}
