/*
 * Exposes read-only approval details for one achievement. Both endpoints call the same core method
 * with the achievement id and differ only in the boolean flag they pass.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Attain.Api.Configuration;
using Attain.Contract.Models;
using Attain.Core;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Asp.Versioning;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Api.Controllers
{
  [ApiVersion("7")]
  [Authorize]
  [ApiController]
  [Route("api/v{version:apiVersion}/[controller]")]
  public class ApproveController(ExportFactory<ICoreServices> coreServices,
                                 CoreDependencies coreDependencies)
                                 : AttainController(coreServices, coreDependencies)
  {
    [HttpGet("data/{id}")]
    [LogException("get approval data for achievement #{id}")]
    public async Task<IList<PendingAgreementItemModel>> GetApprovalData(int id)
    {
      // Passes false, while the pending endpoint passes true, so the flag alone selects which
      // approval items come back.
      return await Core.Achievements.GetApprovalDataAsync(id, false);
    }

    [HttpGet("pending/{id}")]
    [LogException("get pending approval data for achievement #{id}")]
    public async Task<IList<PendingAgreementItemModel>> GetPendingApprovalData(int id)
    {
      return await Core.Achievements.GetApprovalDataAsync(id, true);
    }
  }
}
