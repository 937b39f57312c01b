using System.Security.Claims;
using NUglify.Helpers;
using Attain.Core.CoreServices;
using Attain.Core.MediationBroker.Commands.SettingsCommands;
using Attain.Core.MediationBroker.DTO;
using Attain.Core.MediationBroker.Queries.UserQueries;
using Attain.Core.MediationBroker.Queries.ListQueries;
using Attain.Core.MediationBroker.Queries.SearchQueries;
using Attain.Core.MediationBroker.Responses.ListResponses;
using Attain.Core.MediationBroker.Responses.SearchResponses;
using Attain.Core.MediationBroker.Responses.UserResponses;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using System.Web;
using Attain.Contract.Models;
using Attain.Core.Contract;
using Asp.Versioning;
using Attain.Api.Configuration;
using Attain.Contract.Models.Auth;
using Attain.Contract.Models.Help;
using Attain.Contract.Models.Hubs;
using Attain.Core.Contract.Configuration;
using Attain.Core.Jobs;
using Attain.Core.Services.Transitory;
using Attain.Crosscutting;
using Attain.Module.AI.DTO;
using Attain.Module.Messaging.Dto;
using Attain.Module.Sources.DTO;
using Attain.Module.Sources.Models;
using Attain.Module.Sources.Services;
using Attain.Storage.Data;
using Attain.Storage.DataServices;
using Attain.Storage.Extensions;
using Attain.Storage.Repository.Entity;
using Attain.Core;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Services.Transitory;
using Attain.Module.Communication.Contract;
using Attain.Module.Communication.Models;
using Attain.Module.Hub.Models;
using Attain.Module.Scim.Dto;
using Attain.Storage.Contract.Repository;
using Attain.Storage.DataServices.Contract;
using Attain.Storage.MetadataService;
using Attain.Storage.MetadataService.Models;
using Attain.Storage.Services.Data;
using Microsoft.Extensions.DependencyInjection;
using OpenIddict.Server;
using StackExchange.Redis;
using Attain.Contract;
using Attain.Core.Contract.Models.Auth;
using Attain.Storage.Services;
using Attain.Storage.Services.Items;
using Attain.Storage.Services.Items.Models;
using Attain.Storage.Services.User;
using CsvHelper;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Error = Attain.Core.MediationBroker.DTO.Error;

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
            var result = Core?.Settings.GetSetting(id);
            return result;
        }

        [HttpPost("update")]
        [LogException("update setting #{setting.Id} ({setting.InternalRef})")]
        public void UpdateSetting(SystemSettingModel setting)
        {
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
            var result = Core?.Settings.GetSiteSettings(publicOnly: false);
            return result;
        }
    }
}
