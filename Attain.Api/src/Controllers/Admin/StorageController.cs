/*
 * Admin endpoint that seeds storage and streams progress to the client as server-sent events. The
 * action sets event-stream headers, wraps the response body in a writer, and gives a
 * ProgressHandler over that writer to the admin storage service. It then writes a final done or
 * error event.
 */
using Asp.Versioning;
using Attain.Api.Configuration;
using Attain.Contract;
using Attain.Contract.Models;
using Attain.Core;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Attain.Api.Controllers.Admin;

[Authorize]
[ApiController]
[Route("api/a{version:apiVersion}/[controller]")]
[ApiVersion("7")]
public class StorageController : AttainAdminController
{
  public StorageController(ExportFactory<IAdminServices> adminServices,
    ExportFactory<ICoreServices> coreServices,
    CoreDependencies coreDependencies) : base(adminServices, coreServices, coreDependencies) { }

  [HttpPost("seed")]
  [NoAttainResponse]
  [LogException("seed storage")]
  public async Task<ActionResult> Seed(CancellationToken cancellationToken)
  {
    Response.Headers.CacheControl = "no-cache";
    Response.Headers.Connection = "keep-alive";
    // This header asks a buffering proxy in front, such as nginx, to pass events through as they
    // are written.
    Response.Headers["X-Accel-Buffering"] = "no";
    Response.ContentType = "text/event-stream";

    // leaveOpen keeps the response body usable after the writer is disposed.
    await using var writer = new StreamWriter(Response.Body, Encoding.UTF8, leaveOpen: true);

    var progress = new ProgressHandler(writer);
    try
    {
      await Admin.Storage.SeedAsync(progress, cancellationToken);
      await progress.ReportProgressAsync("done", "Seed finished.");
    }
    catch (Exception ex)
    {
      await progress.ReportProgressAsync("error", "Seed failed: " + FlattenMessages(ex));
      // The error event is written before the rethrow, so the client receives the message even
      // though the request then fails.
      throw;
    }

    return new EmptyResult();
  }

  /// <summary>
  /// Walks the inner-exception chain in order, so an outer "A" with inner "B" gives "A -&gt; B".
  /// </summary>
  private static string FlattenMessages(Exception ex)
  {
    var parts = new List<string>();
    var current = ex;
    while (current != null)
    {
      parts.Add(current.Message);
      current = current.InnerException;
    }

    return string.Join(" -> ", parts);
  }

}
