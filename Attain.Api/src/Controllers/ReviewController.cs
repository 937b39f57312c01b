/*
 * Exposes review fields and the reusable values attached to them over HTTP. Every action passes
 * its bound arguments straight to Core.Review and returns that call's result unchanged. The
 * controller keeps no state of its own, so the actions can be called in any order. Each action
 * carries a LogException attribute that describes the operation.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Mvc;
using System.Web;
using Asp.Versioning;
using Attain.Api.Configuration;
using Attain.Core;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Configuration;
using Attain.Core.Jobs;
using CsvHelper;
using Hangfire;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc.ApiExplorer;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Primitives;
using StackExchange.Redis;
using Attain.Core.Contract;
using Attain.Contract.Models;
using Attain.Module.Communication.Contract;
using Attain.Module.Communication.Models;
using Microsoft.Extensions.Options;
using Attain.Contract;
using Newtonsoft.Json;

using Task = System.Threading.Tasks.Task;
using Microsoft.Extensions.DependencyInjection;
using System.Linq.Expressions;

namespace Attain.Api.Controllers
{
    /// <summary>
    /// Every route requires an authenticated caller. Because ApiVersion 7 fills the version
    /// segment, the routes resolve to api/v7/review/... Core is inherited from AttainController,
    /// which receives both injected dependencies.
    /// </summary>
    [Authorize]
    [ApiController]
    [Route("api/v{version:apiVersion}/[controller]")]
    [ApiVersion("7")]
    public class ReviewController(ExportFactory<ICoreServices> coreServices, CoreDependencies coreDependencies) : AttainController(coreServices, coreDependencies)
    {
        [HttpGet("list")]
        [LogException("get a list of review fields.")]
        public async Task<ICollection<ReviewFieldModel>> List()
        {
            // The list is returned exactly as Core.Review produces it, with no filtering or paging
            // applied here.
            var fields = await Core.Review.GetFieldsAsync();
            return fields;
        }


        [HttpGet("get")]
        [LogException("get a review field ID=#{id}.")]
        public async Task<ReviewFieldModel> Get(int id)
        {
            // id binds from the query string, so a call looks like get?id=5.
            var field = await Core.Review.GetFieldAsync(id);
            return field;
        }


        [HttpPost("create")]
        [LogException("create a review field.")]
        public async Task<ReviewFieldModel> Create(ReviewFieldModel field)
        {
            // Under ApiController the complex field parameter binds from the JSON body. The caller
            // receives the model returned by CreateFieldAsync, not the one that was posted.
            var result = await Core.Review.CreateFieldAsync(field);
            return result;
        }

        [HttpPost("update")]
        [LogException("update a review field ID=#{field.Id}.")]
        public async Task<bool> Update(ReviewFieldModel field)
        {
            // The boolean from UpdateFieldAsync becomes the response body as it is.
            var result = await Core.Review.UpdateFieldAsync(field);
            return result;
        }

        /// <summary>
        /// The two route attributes let the id come from either the query or the path, so both
        /// delete?id=5 and delete/5 reach this action.
        /// </summary>
        [HttpGet("delete")]
        [HttpGet("delete/{id}")]
        [LogException("delete a review field ID=#{id}.")]
        public async Task<bool> Delete(int id)
        {
            var result = await Core.Review.DeleteFieldAsync(id);
            return result;
        }

        [HttpGet("values")]
        [LogException("get a list of reusable values for review field ID=#{id}.")]
        public async Task<ICollection<ReviewValueModel>> GetReusableValues(int id)
        {
            // id here is the review field's id; the values returned belong to that field.
            var values = await Core.Review.GetReusableValuesAsync(id);
            return values;
        }

        [HttpPost("add")]
        [LogException("add a reusable value for review field ID=#{id}.")]
        public async Task<ReviewValueModel> AddReusableValue(int id, ReviewValueModel value)
        {
            // id binds from the query and value from the body, so a call is POST add?id=5 with the
            // value as JSON.
            var result = await Core.Review.AddReusableValueAsync(id, value);
            return result;
        }

        [HttpGet("remove")]
        [LogException("remove a reusable value ID=#{id}.")]
        public async Task<bool> RemoveReusableValue(int id)
        {
            // Unlike AddReusableValue, id here names the reusable value itself rather than its
            // field.
            var result = await Core.Review.RemoveReusableValueAsync(id);
            return result;
        }

        [HttpGet("apply")]
        [LogException("set a value for field '{fieldInternalRef}' on achievement ID={achId}.")]
        public async Task<ReviewItemModel[]> ApplyReviewValueToAchievement(int id, string field)
        {
            // id and field both come from the query string and are forwarded unchanged. The
            // response is the array of review items returned by the core call.
            var result = await Core.Review.ApplyReviewValueToAchievementAsync(id, field);
            return result;
        }
    }
}
