/*
 * Receives front-end telemetry over HTTP POST and hands each payload unchanged to Core.Usage as a
 * single log entry, a single usage trace or a batch of entries. Each action awaits the service
 * call and then answers 200 with no body. Only the batch action checks its input first. The
 * LogException templates read fields of the bound model, such as its level or its component and
 * method.
 */
using System.Web;
using Asp.Versioning;
using Attain.Api.Configuration;
using Attain.Api.Configuration.Filters;
using Attain.Core.Contract.Aspects;
using Attain.Contract.Models;
using Attain.Core;
using Attain.Core.Contract;
using Attain.Core.Contract.Cache;
using Attain.Contract.Enums;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Attain.Api.Controllers {
    //
    // summary:
    //     Controller for site usage.
    [Authorize]
    [ApiController]
    [Route("api/v{version:apiVersion}/[controller]")]
    [ApiVersion("7")]
    public class UsageController(ExportFactory<ICoreServices> coreServices, CoreDependencies coreDependencies) : AttainController(coreServices, coreDependencies) {

        [HttpPost("log")]
        [LogException("save a frontend log entry at level {model.Level}")]
        public async Task<IActionResult> SaveLog(WebLogModel model) {
            await Core.Usage.SaveLogAsync(model);
            return Ok();
        }

        [HttpPost("trace")]
        [LogException("save a frontend usage trace for {model.Component}.{model.Method}")]
        public async Task<IActionResult> SaveUsage(WebUsageModel model) {
            await Core.Usage.SaveUsageAsync(model);
            return Ok();
        }

        /// <summary>
        /// The batch endpoint is the only one here marked NoTrace.
        /// </summary>
        [HttpPost("batch")]
        [NoTrace]
        [LogException("save a batch of frontend telemetry entries")]
        public async Task<IActionResult> SaveBatch(WebTelemetryBatchModel batch) {
            // A missing body or a batch of more than 500 entries gets 400 before anything is
            // saved. A batch of exactly 500 passes, and one of 501 is refused.
            if (batch == null || batch.Count > 500) {
                return BadRequest();
            }
            // Reached only once the size check has passed, so the service never sees a null batch
            // from this action.
            await Core.Usage.SaveBatchAsync(batch);
            return Ok();
        }
    }
}
