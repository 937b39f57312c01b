/*
 * Admin endpoints that act on the running process: one asks the host to stop, and two
 * development-only test endpoints allocate and release memory. Each action checks that the current
 * account context is an administrator and answers 403 otherwise. The memory endpoints first check
 * the environment and answer 404 outside Development. Memory kept by allocate lives in a static
 * list shared by all controller instances and requests, guarded by a lock on that list, until
 * release clears it.
 */
using Asp.Versioning;
using Attain.Api.Configuration;
using Attain.Contract;
using Attain.Core;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Storage;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Attain.Api.Controllers.Admin;

[Authorize]
[ApiController]
[Route("api/a{version:apiVersion}/[controller]")]
[ApiVersion("7")]
public class ProcessController : AttainAdminController
{
  /// <summary>
  /// Each entry is one 1 MB block, so the count equals the megabytes held.
  /// </summary>
  private static readonly List<byte[]> _held = new();

  private readonly IAccountContext _accountContext;
  private readonly IHostApplicationLifetime _lifetime;
  private readonly IWebHostEnvironment _environment;

  public ProcessController(ExportFactory<IAdminServices> adminServices,
    ExportFactory<ICoreServices> coreServices,
    CoreDependencies coreDependencies,
    IHostApplicationLifetime lifetime,
    IWebHostEnvironment environment) : base(adminServices, coreServices, coreDependencies)
  {
    _accountContext = coreDependencies.AccountContext;
    _lifetime = lifetime;
    _environment = environment;
  }

  /// <summary>
  /// Gracefully stops the host. Administrator only.
  /// </summary>
  [HttpPost("shutdown")]
  [LogException("request a graceful process shutdown")]
  public async Task<IActionResult> Shutdown()
  {
    if (!IsAdministrator())
    {
      return StatusCode(403);
    }

    var accountId = _accountContext.Current?.Id ?? 0;
    WriteConsole.Warn($"graceful shutdown requested through the API by account {accountId}");
    Log.Warning("Graceful process shutdown requested through the API by account {0}.", accountId);

    // StopApplication signals the host to begin stopping and returns, so the response below is
    // still produced.
    _lifetime.StopApplication();

    return await Task.FromResult(Ok(true));
  }

  /// <summary>
  /// Development-only test endpoint. Allocates (and optionally holds) a number of megabytes so the
  /// process working set climbs. Disabled in non-Development environments.
  /// </summary>
  [HttpPost("allocate")]
  [LogException("allocate test memory")]
  public async Task<IActionResult> Allocate([FromQuery] int mb, [FromQuery] bool hold = true)
  {
    // The environment check comes first, so outside Development even administrators get 404.
    if (!_environment.IsDevelopment())
    {
      return NotFound();
    }

    if (!IsAdministrator())
    {
      return StatusCode(403);
    }

    // For example, mb = 3 builds three blocks of 1,048,576 bytes each.
    if (mb < 1 || mb > 4096)
    {
      return BadRequest("mb must be between 1 and 4096.");
    }

    var blocks = new List<byte[]>(mb);
    for (var i = 0; i < mb; i++)
    {
      var block = new byte[1024 * 1024];
      // i & 0xFF keeps the low 8 bits, so blocks 0, 1 and 2 are filled with 0, 1 and 2, and block
      // 256 wraps back to 0.
      Array.Fill(block, (byte)(i & 0xFF));
      blocks.Add(block);
    }

    // With hold false only the local list refers to the blocks, so the held total reported below
    // leaves them out.
    if (hold)
    {
      lock (_held)
      {
        _held.AddRange(blocks);
      }
    }

    WriteConsole.Info($"process test: allocated {mb} MB, hold={hold}, held total {HeldMb()} MB");
    return await Task.FromResult(Ok(HeldMb()));
  }

  /// <summary>
  /// Development-only test endpoint. Releases memory held by prior allocate calls.
  /// Disabled in non-Development environments.
  /// </summary>
  [HttpPost("release")]
  [LogException("release test memory")]
  public async Task<IActionResult> Release()
  {
    if (!_environment.IsDevelopment())
    {
      return NotFound();
    }

    if (!IsAdministrator())
    {
      return StatusCode(403);
    }

    int released;
    lock (_held)
    {
      // The count is read and the list cleared under the same lock, so a concurrent allocate
      // cannot slip in between.
      released = _held.Count;
      _held.Clear();
    }

    WriteConsole.Info($"process test: released {released} MB");
    return await Task.FromResult(Ok(released));
  }

  private static int HeldMb()
  {
    lock (_held)
    {
      return _held.Count;
    }
  }

  private bool IsAdministrator()
  {
    var accountContext = _accountContext.Current;
    // A null context fails the property pattern, so requests without an account context are
    // refused.
    return accountContext is { IsAdmin: true };
  }
}
