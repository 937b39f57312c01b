/*
 * Answers keyword searches with a count or a set of results. Both actions forward the query values
 * synchronously to Core.Search and wrap the output in a 200 OK result. Neither action adds paging,
 * caching or validation of its own.
 */
using Asp.Versioning;
using Attain.Api.Configuration;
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
using Attain.Core;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Configuration;
using Attain.Core.Jobs;
using Attain.Module.Communication.Contract;
using Attain.Module.Communication.Models;
using CsvHelper;
using Hangfire;
using Microsoft.AspNetCore.Mvc.Formatters;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using StackExchange.Redis;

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
            // keywords is nullable, so a request to count with no keywords query reaches GetCount
            // with null.
            var results = Core.Search.GetCount(keywords);

            return Ok(results);
        }

        [HttpGet("find")]
        public ActionResult<SearchEngineResultsModel> Find(string? keywords, string tab, int skip)
        {
            // keywords, tab and skip come from the query string and are passed to Core.Search.Find
            // unchanged. The result object is returned whole inside Ok.
            var results = Core.Search.Find(keywords, tab, skip);

            return Ok(results);
        }
    }
}
