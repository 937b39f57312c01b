/*
 * Accepts a staff list upload, either CSV or organization-map JSON, as base64 text and streams
 * progress back to the caller as server-sent events. The load and save endpoints both go through
 * one private routine and differ only in whether the parsed result is also persisted. That routine
 * sets the event-stream headers, decodes the payload, and turns a detected organization map into
 * CSV. It then loads the CSV through the admin service, saves it if asked, and ends with a
 * "complete" or "error" event. A progress handler wrapping the response body carries every event,
 * so headers must be set before anything is written.
 */
using System.Text;
using System.Threading;
using System.Threading.Tasks; // Required for asynchronous operations
using Asp.Versioning;
using Attain.Api.Configuration;
using Attain.Contract.Models;
using Attain.Core;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Module.AI.Core.Tools;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection; // For ExportFactory
using Newtonsoft.Json;

namespace Attain.Api.Controllers {
  /// <summary>
  /// Administrative controller for managing individuals and configurations.
  /// </summary>
  [Authorize]
  [ApiController]
  [Route("api/a{version:apiVersion}/[controller]")]
  [ApiVersion("7")]
  public class IndAdminController : AttainAdminController {
    /// <summary>
    /// Initializes a new instance of the <see cref="IndAdminController"/> class.
    /// </summary>
    /// <param name="adminServices">Factory for creating administration service instances.</param>
    /// <param name="coreServices">Factory for creating core service instances.</param>
    /// <param name="coreDependencies">Core dependencies object.</param>
    public IndAdminController(ExportFactory<IAdminServices> adminServices, ExportFactory<ICoreServices> coreServices, CoreDependencies coreDependencies) : base(adminServices, coreServices, coreDependencies) { }

    #region Ignore Example
    /// <summary>
    /// Returns a sample string, possibly for testing or placeholder purposes.
    /// </summary>
    /// <returns>A string "Good!" asynchronously.</returns>
    [HttpGet]
    public async Task<string> GetSample() {
      // Wraps a constant in an already completed task so the action keeps an async signature; no
      // service is touched.
      string result = await Task.FromResult("Good!");
      return result;
    }
    #endregion

    /// <summary>
    /// Processes an uploaded CSV file containing individual data (base64 encoded) and loads it into the system, streaming progress.
    /// </summary>
    /// <param name="file">The file data wrapper containing the base64 encoded CSV.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>A streaming result containing the process details or logs.</returns>
    [HttpPost("load")]
    [LogException("load individuals from csv")]
    public async Task<ActionResult> IndLoad([FromBody] EtlFileModel file, CancellationToken cancellationToken) {
      // Preview path: the upload is parsed and progress is streamed, but nothing is persisted
      // because save is false.
      var res = await RunSseAsync(file, save: false, cancellationToken);
      return res;
    }

    /// <summary>
    /// Processes an uploaded CSV file containing individual data, loads it into the system, and saves changes, streaming progress.
    /// </summary>
    /// <param name="file">The file data wrapper containing the base64 encoded CSV.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>A streaming result containing the process details or logs.</returns>
    [HttpPost("save")]
    [LogException("load and save individuals from csv")]
    public async Task<ActionResult> IndSave([FromBody] EtlFileModel file, CancellationToken cancellationToken) {
      // Runs the same pipeline as the load endpoint, and the parsed result is also persisted
      // whenever the load step succeeds.
      var res = await RunSseAsync(file, save: true, cancellationToken);
      return res;
    }

    /// <summary>
    /// Runs the ETL process over Server-Sent Events.
    /// </summary>
    /// <param name="file">The file data wrapper containing the base64 encoded CSV.</param>
    /// <param name="save">Whether to save the results to the database.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>An action result indicating success.</returns>
    private async Task<ActionResult> RunSseAsync(EtlFileModel file, bool save, CancellationToken cancellationToken) {

      // Set headers for SSE
      Response.Headers.CacheControl = "no-cache";
      Response.Headers.Connection = "keep-alive";
      // Asks a buffering reverse proxy to pass each event on at once instead of holding it until
      // the response ends.
      Response.Headers["X-Accel-Buffering"] = "no"; // For Nginx

      // Clients read the body as server-sent events only with this content type, and it has to be
      // in place before the first write sends the headers.
      Response.ContentType = "text/event-stream";

      // Create a writer that writes directly to the Response.Body
      // Using leaveOpen: true because Kestrel handles the stream lifecycle
      await using var writer = new StreamWriter(Response.Body, Encoding.UTF8, leaveOpen: true);

      // Create ProgressHandler wrapping the writer
      var progress = new ProgressHandler(writer);

      // Validation and decoding sit inside the try so their failures also reach the client as an
      // error event before being rethrown.
      try {
        ArgumentNullException.ThrowIfNull(file, nameof(file));
        // An empty payload fails here instead of decoding to zero bytes and reaching the loader.
        ArgumentException.ThrowIfNullOrEmpty(file.Data, nameof(file.Data));

        // Get base64 CSV
        string base64Csv = file.Data.Contains(',') ? file.Data.Split(',').Last() : file.Data;
        // Data may come as a data URL, a prefix ending in a comma and then the payload, so only
        // the text after the last comma is decoded; otherwise the whole string is. Invalid base64
        // throws FormatException, which surfaces as the error event.
        var csvBytes = Convert.FromBase64String(base64Csv);

        // Convert an organization map JSON file to an individual load csv
        var prefix = Encoding.UTF8.GetString(csvBytes, 0, Math.Min(30, csvBytes.Length)).TrimStart();
        // Only the first 30 bytes are decoded and then trimmed, and leading whitespace counts
        // toward those 30. So the organizationMap key must appear early: a file starting with
        // {"organizationMap": [ takes the JSON path, while a CSV never starts with a brace.
        if (prefix.StartsWith("{") && prefix.Contains("organizationMap")) {
          var root = JsonConvert.DeserializeObject<dynamic>(Encoding.UTF8.GetString(csvBytes));
          // Only the organizationMap member is serialized back to text and deserialized into typed
          // items, so the rest of the document is ignored.
          List<OrganizationMapGeneratorTool.IndividualItem> items = JsonConvert.DeserializeObject<List<OrganizationMapGeneratorTool.IndividualItem>>(root.organizationMap.ToString());
          var internalCsv = OrganizationMapGeneratorTool.GenerateCsv(items);
          // The generated CSV replaces the uploaded bytes, so the loader below always receives CSV
          // whichever format was sent.
          csvBytes = Encoding.UTF8.GetBytes(internalCsv);
        }

        // Load Individuals
        var result = await Admin.LoadIndividuals.LoadFromCsvAsync(csvBytes, file.Link, progress);

        // Saving consumes the successful load result; after a failed load the unsaved result is
        // still sent in the complete event.
        if (save && result.Success) {
          result = await Admin.LoadIndividuals.SaveFromCsvAsync(result, file.Link, progress);
        }

        // Report completion with the results
        await progress.ReportProgressAsync("complete", save ? "saved" : "loaded", new o<EtlIndResultModel>(result));
      } catch (Exception ex) {
        // The failure message goes out on the open stream so the client sees it, and the exception
        // then continues past this action.
        await progress.ReportProgressAsync("error", (save ? "Save" : "Load") + " failed: " + ex.Message);
        throw; // Re-throw to propagate to the caller
      }

      // All content has already gone out through the stream, so no further body is produced here.
      return new EmptyResult(); // Explicitly return an empty result
    }
  }
}
