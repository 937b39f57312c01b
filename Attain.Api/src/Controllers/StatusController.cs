/*
 * Exposes one authorized, versioned endpoint that updates a single named field of a status record.
 * It forwards id, field and value unchanged to Core.Statuses.SetFieldAsync and returns that call's
 * boolean result as the response body. The route has no placeholders, so all three arguments bind
 * from the query string.
 */
using Asp.Versioning;
using Attain.Api.Configuration;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Primitives;
using Newtonsoft.Json;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace Attain.Api.Controllers
{
    [ApiController]
    [Authorize]
    [Route("api/v{version:apiVersion}/[controller]")]
    [ApiVersion("7")]
    public class StatusController(ExportFactory<ICoreServices> coreServices, Core.CoreDependencies coreDependencies) : AttainController(coreServices, coreDependencies)
    {
        [HttpPost("update")]
        [LogException("update status #{id} field '{field}'")]
        public async Task<bool> Update(int id, string field, string value)
        {
            return await Core.Statuses.SetFieldAsync(id, field, value);
        }
    }
}
