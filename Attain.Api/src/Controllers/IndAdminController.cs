/*
 * Streams progress to the browser as Server-Sent Events while it checks or stores an uploaded
 * staff list. The list arrives as base64 text, optionally behind a data-URL style prefix. If it is
 * an organisation-map JSON document, it is first turned into CSV. Both endpoints share one routine
 * that decodes the list, runs the load, and runs the save only when saving was requested and the
 * load succeeded. The final result or the error goes out as the last event.
 */
using System.Text;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Asp.Versioning;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Primitives;
using Newtonsoft.Json;
using Attain.Api.Configuration;
using Attain.Contract;
using Attain.Contract.Models;
using Attain.Core;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Module.AI.Core.Tools;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using System;
using System.IO;

namespace Attain.Api.Controllers
{
  [ApiVersion("7")]
  [Authorize]
  [ApiController]
  [Route("api/a{version:apiVersion}/[controller]")]
  public class IndAdminController(ExportFactory<IAdminServices> adminServices,
                                ExportFactory<ICoreServices> coreServices,
                                CoreDependencies coreDependencies)
                                : AttainAdminController(adminServices, coreServices, coreDependencies)
  {
    [HttpGet]
    public async Task<string> GetSample()
    {
      // Returns a fixed string and touches no services.
      return await Task.FromResult("Good!");
    }

    [HttpPost("load")]
    [LogException("load individuals from csv")]
    public async Task<ActionResult> IndLoad([FromBody] EtlFileModel file, CancellationToken cancellationToken)
    {
      // Passing save: false stops after the load, so nothing is stored.
      return await RunSseAsync(file, save: false, cancellationToken);
    }

    [HttpPost("save")]
    [LogException("load and save individuals from csv")]
    public async Task<ActionResult> IndSave([FromBody] EtlFileModel file, CancellationToken cancellationToken)
    {
      return await RunSseAsync(file, save: true, cancellationToken);
    }

    // Opens a Server-Sent Events response and runs the load/save operation,
    // reporting progress through the progress handler.
    private async Task<ActionResult> RunSseAsync(EtlFileModel file, bool save, CancellationToken cancellationToken)
    {
      // These headers and the content type must be set before the writer first flushes to the
      // body, otherwise events may be cached or buffered rather than streamed.
      Response.Headers.CacheControl = "no-cache";
      Response.Headers.Connection = "keep-alive";
      Response.Headers["X-Accel-Buffering"] = "no";
      Response.ContentType = "text/event-stream";

      // leaveOpen keeps Response.Body open when the writer is disposed, since the framework owns
      // the response stream.
      await using var writer = new StreamWriter(Response.Body, Encoding.UTF8, leaveOpen: true);
      var progress = new ProgressHandler(writer);

      try
      {
        ArgumentNullException.ThrowIfNull(file);
        ArgumentException.ThrowIfNullOrEmpty(file.Data);

        // For input like "header,payload" only the text after the last comma is decoded; input
        // with no comma is decoded whole.
        var base64 = file.Data.Contains(',') ? file.Data.Split(',').Last() : file.Data;
        var decoded = Convert.FromBase64String(base64);

        // If the payload is an Org Map JSON, transform it to the canonical
        // individual CSV before loading.
        var preview = Encoding.UTF8.GetString(decoded, 0, Math.Min(30, decoded.Length)).TrimStart();
        if (preview.StartsWith("{") && preview.Contains("organizationMap"))
        {
          dynamic orgMap = JsonConvert.DeserializeObject(Encoding.UTF8.GetString(decoded));
          List<OrganizationMapGeneratorTool.IndividualItem> data = JsonConvert.DeserializeObject<List<OrganizationMapGeneratorTool.IndividualItem>>(
            orgMap.organizationMap.ToString());
          var csv = OrganizationMapGeneratorTool.GenerateCsv(data);
          decoded = Encoding.UTF8.GetBytes(csv);
        }

        var result = await Admin.LoadIndividuals.LoadFromCsvAsync(decoded, file.Link, progress);

        // The save receives the loaded result, so it never runs on a failed load.
        if (save && result.Success)
          result = await Admin.LoadIndividuals.SaveFromCsvAsync(result, file.Link, progress);

        await progress.ReportProgressAsync(type: "complete", message: save ? "saved" : "loaded", data: new { result });
      }
      catch (Exception ex)
      {
        await progress.ReportProgressAsync(type: "error", message: $"{(save ? "Save" : "Load")} failed: {ex.Message}");
        // The error event is written first, then the exception is rethrown.
        throw;
      }

      // The response body has already been written as events, so no further content is returned.
      return new EmptyResult();
    }
  }
}
