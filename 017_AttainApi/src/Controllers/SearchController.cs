using Asp.Versioning;
using Attain.Api.Configuration;
using Attain.Core.CoreServices;
using Attain.Core.MediationBroker.Commands.SettingsCommands;
using Attain.Core.MediationBroker.DTO;
using Attain.Core.MediationBroker.Queries.ListQueries;
using Attain.Core.MediationBroker.Queries.SearchQueries;
using Attain.Core.MediationBroker.Responses.ListResponses;
using Attain.Core.MediationBroker.Responses.SearchResponses;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ApiExplorer;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Primitives;
using System.Security.Claims;
using System.Web;
using Attain.Contract.Models;
using Attain.Contract.Models.Auth;
using Attain.Contract.Models.Help;
using Attain.Contract.Models.Hubs;
using Attain.Core;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Configuration;
using Attain.Core.Contract.Services.Transitory;
using Attain.Core.Jobs;
using Attain.Core.Services.Transitory;
using Attain.Crosscutting;
using Attain.Module.AI.DTO;
using Attain.Module.Communication.Contract;
using Attain.Module.Communication.Models;
using Attain.Module.Hub.Models;
using Attain.Module.Messaging.Dto;
using Attain.Module.Sources.DTO;
using Attain.Module.Sources.Models;
using Attain.Module.Sources.Services;
using Attain.Storage.Contract.Repository;
using Attain.Storage.Data;
using Attain.Storage.DataServices;
using Attain.Storage.DataServices.Contract;
using Attain.Storage.Extensions;
using Attain.Storage.MetadataService;
using Attain.Storage.MetadataService.Models;
using Attain.Storage.Repository.Entity;
using Attain.Storage.Services;
using Attain.Storage.Services.Data;
using Attain.Storage.Services.Items;
using Attain.Storage.Services.Items.Models;
using Attain.Storage.Services.User;
using CsvHelper;
using Hangfire;
using Microsoft.AspNetCore.Mvc.Formatters;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using NUglify.Helpers;
using OpenIddict.Server;
using StackExchange.Redis;
using Error = Attain.Core.MediationBroker.DTO.Error;

namespace Attain.Api.Controllers
{
    [Authorize]
    [ApiController]
    [Route("api/v{version:apiVersion}/[controller]")]
    [ApiVersion("7")]
    public class SearchController(ExportFactory<ICoreServices> coreServices, CoreDependencies coreDependencies) : AttainController(coreServices, coreDependencies)
    {
        [HttpGet("count")]
        public ActionResult<SearchEngineCountModel> GetCount(string? keywords)
        {
            var results = Core.Search.GetCount(keywords);

            return Ok(results);
        }

        [HttpGet("find")]
        public ActionResult<SearchEngineResultsModel> Find(string? keywords, string tab, int skip)
        {
            var results = Core.Search.Find(keywords, tab, skip);

            return Ok(results);
        }
    }
}
