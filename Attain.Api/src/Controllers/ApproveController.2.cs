/*
 * Returns approval data for one achievement through two GET endpoints. Both call the same core
 * service method and differ only in the boolean flag they pass: false for the data route and true
 * for the pending route. The achievement id comes from the route, and the list is returned as the
 * service produces it.
 */
using Asp.Versioning;
using Attain.Api.Configuration;
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Api.Controllers {
  /// <summary>
  /// Controller for managing achievement approvals and agreement data.
  /// </summary>
  [Authorize]
  [ApiController]
  [Route("api/v{version:apiVersion}/[controller]")]
  [ApiVersion("7")]
  public class ApproveController : AttainController {
    /// <summary>
    /// Initializes a new instance of the <see cref="ApproveController"/> class.
    /// </summary>
    /// <param name="coreServices">Factory for creating core service instances.</param>
    /// <param name="coreDependencies"><see cref="Attain.Core.CoreDependencies"/> object that holds common service dependencies.</param>
    public ApproveController(ExportFactory<ICoreServices> coreServices, Attain.Core.CoreDependencies coreDependencies) : base(coreServices, coreDependencies) { }

    /// <summary>
    /// Retrieves agreement data for a specific achievement.
    /// </summary>
    /// <param name="id">The ID of the achievement.</param>
    /// <returns>A list of agreement items.</returns>
    [HttpGet("data/{id}")]
    [LogException("get approval data for achievement #{id}")]
    public async Task<IList<PendingAgreementItemModel>> GetApprovalData(int id) {
      // The id is not checked here, so an unknown or non-positive achievement id is left for the
      // service to handle; the flag is false on this route.
      return await Core.Achievements.GetApprovalDataAsync(id, false);
    }

    /// <summary>
    /// Retrieves pending agreement data for a specific achievement.
    /// </summary>
    /// <param name="id">The ID of the achievement.</param>
    /// <returns>A list of pending agreement items.</returns>
    [HttpGet("pending/{id}")]
    [LogException("get pending approval data for achievement #{id}")]
    public async Task<IList<PendingAgreementItemModel>> GetPendingApprovalData(int id) {
      // Setting the flag to true is the only difference from the data route above.
      return await Core.Achievements.GetApprovalDataAsync(id, true);
    }
  }
}
