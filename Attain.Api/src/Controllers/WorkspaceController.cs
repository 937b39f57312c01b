/*
 * Returns one page of workspaces from Core.Workspaces to any authenticated caller on API version
 * 7. The result is passed through untouched, with no filtering or shaping in the controller.
 */
using System.Threading.Tasks;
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
    [Authorize]
    [ApiController]
    [Route("api/v{version:apiVersion}/[controller]")]
    [ApiVersion("7")]
    public class WorkspaceController(ExportFactory<ICoreServices> coreServices, CoreDependencies coreDependencies) : AttainController(coreServices, coreDependencies) {

        [HttpGet("list")]
        [LogException("get a list of workspaces")]
        public async Task<PageableListModel<WorkspaceItemModel>> GetWorkspacesList(int skip = 0, int take = int.MaxValue, bool includeInactive = false) {
            // With the usual skip and take meaning, skip=20&take=10 asks for the third page of
            // ten.
            var r = await Core.Workspaces.GetListAsync(skip, take, includeInactive);
            return r;
        }
    }
}
