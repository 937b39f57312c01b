/*
 * Exposes admin endpoints that turn an uploaded file into achievements. The load and save
 * endpoints both go through RunSseAsync, which decodes a base64 payload and turns a JSON outcome
 * map into CSV first if it finds one. It then loads the CSV, saves it only when asked and the load
 * succeeded, and streams progress to the client as server-sent events. The security endpoint takes
 * an already loaded result and returns that same model after the service has processed it.
 */
using Asp.Versioning;
using Attain.Api.Configuration;
using Attain.Contract.Models;
using Attain.Core;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Attain.Api.Controllers
{
    [ApiVersion("7")]
    [Route("api/a{version:apiVersion}/[controller]")]
    [ApiController]
    [Authorize]
    public class AchAdminController : AttainAdminController
    {
        public AchAdminController(
            ExportFactory<IAdminServices> adminServices,
            ExportFactory<ICoreServices> coreServices,
            CoreDependencies coreDependencies) : base(adminServices, coreServices, coreDependencies)
        {
        }

        /// <summary>
        /// test get
        /// </summary>
        /// <returns>text</returns>
        [HttpGet]
        public async Task<string> GetSample()
        {
            return await Task.FromResult("Good!");
        }

        /// <summary>
        /// Load achievements from a CSV file with SSE progress streaming (preview, no save).
        /// </summary>
        [HttpPost("load")]
        [LogException("load achievements from csv")]
        public async Task<ActionResult> AchLoad([FromBody] EtlFileModel file, CancellationToken cancellationToken)
        {
            var dataResult = await this.RunSseAsync(file, save: false, cancellationToken);
            return dataResult;
        }

        /// <summary>
        /// Load and save achievements from a CSV file with SSE progress streaming.
        /// </summary>
        [HttpPost("save")]
        [LogException("load and save achievements from csv")]
        public async Task<ActionResult> AchSave([FromBody] EtlFileModel file, CancellationToken cancellationToken)
        {
            var dataResult = await this.RunSseAsync(file, save: true, cancellationToken);
            return dataResult;
        }

        /// <summary>
        /// Generate security, retry policies, and completion suggestions for loaded achievements.
        /// </summary>
        [HttpPost("security")]
        [LogException("generate security and suggestions for loaded achievements")]
        public async Task<EtlAchResultModel> AchSecurity(EtlAchResultModel model)
        {
            // The same model instance is returned, so whatever the service sets on it reaches the
            // client.
            await this.Admin.LoadAchievements.GenerateSecurityAndSuggestionsAsync(model);
            return model;
        }

        private async Task<ActionResult> RunSseAsync(
            EtlFileModel? file,
            bool save,
            CancellationToken cancellationToken)
        {
            // These headers keep caches and proxies from buffering the event stream, so each
            // progress event reaches the client as it is written.
            Response.Headers.CacheControl = "no-cache";
            Response.Headers.Connection = "keep-alive";
            Response.Headers["X-Accel-Buffering"] = "no";
            Response.ContentType = "text/event-stream";

            // A bufferSize of -1 selects the default buffer size, and leaveOpen keeps
            // Response.Body open when the writer is disposed at the end of the method.
            var writer = new StreamWriter(Response.Body, Encoding.UTF8, bufferSize: -1, leaveOpen: true);
            await using var _ = writer;
            var progress = new ProgressHandler(writer);

            try
            {
                ArgumentNullException.ThrowIfNull(file, nameof(file));
                ArgumentException.ThrowIfNullOrEmpty(file.Data, nameof(file.Data));

                // Data may arrive as a data URL, so only the text after the last comma is decoded;
                // for example "data:text/csv;base64,XYZ" yields "XYZ", and data without a comma is
                // decoded as it is.
                var base64 = file.Data!.Contains(',') ? file.Data.Split(',').Last() : file.Data;
                var csvBytes = Convert.FromBase64String(base64);

                // Only the first bytes, at most 26, are checked to tell a JSON document from CSV
                // without decoding the whole payload twice.
                var preview = Encoding.UTF8.GetString(csvBytes, 0, Math.Min(26, csvBytes.Length)).TrimStart();
                if (preview.StartsWith("{") && preview.Contains("outcomeMap"))
                {
                    // The outcomeMap property of the JSON is turned into CSV, and the CSV bytes
                    // replace the uploaded ones, so the loader below always receives CSV.
                    var schemaObj = Newtonsoft.Json.JsonConvert.DeserializeObject<dynamic>(Encoding.UTF8.GetString(csvBytes));
                    System.Collections.Generic.List<Attain.Module.AI.Core.Tools.OutcomeMapGeneratorTool.OutcomeItem> outcomeItems = Newtonsoft.Json.JsonConvert.DeserializeObject<System.Collections.Generic.List<Attain.Module.AI.Core.Tools.OutcomeMapGeneratorTool.OutcomeItem>>(schemaObj.outcomeMap.ToString());
                    var csvText = Attain.Module.AI.Core.Tools.OutcomeMapGeneratorTool.GenerateCsv(outcomeItems);
                    csvBytes = Encoding.UTF8.GetBytes(csvText);
                }

                var model = await this.Admin.LoadAchievements.LoadFromCsvAsync(csvBytes, file.Link, progress);

                // When the load fails or save is false, the loaded model is what gets reported,
                // unsaved.
                EtlAchResultModel result = model;
                if (save && result.Success)
                {
                    result = await this.Admin.LoadAchievements.SaveFromCsvAsync(result, file.Link, progress, file.SourceIds, cancellationToken);
                }

                await progress.ReportProgressAsync("complete", save ? "saved" : "loaded", new { model = result });
            }
            catch (Exception ex)
            {
                // The error is written as an event first, because the stream is already open, and
                // is then rethrown.
                await progress.ReportProgressAsync("error", (save ? "Save" : "Load") + " failed: " + ex.Message, null);
                throw;
            }

            // The body has already been written through the stream, so no further content is
            // returned.
            return new EmptyResult();
        }
    }
}
