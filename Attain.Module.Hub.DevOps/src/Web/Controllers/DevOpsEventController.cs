/*
 * Accepts a POST to an authorized, version 7 hub endpoint, reads the raw request body as text and
 * returns it as parsed JSON; an empty or malformed body gets a 400 with an error object.
 */
using Asp.Versioning;
using Attain.Api.Configuration;
using Attain.Core.Contract;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Attain.Module.Hub.DevOps.Web.Controllers;

[Authorize]
[ApiController]
[Route("api/hub/v{version:apiVersion}/[controller]")]
[ApiVersion( "7" )]
public class DevOpsEventController : AttainModuleController
{
    public DevOpsEventController( CoreModuleDependencies coreDependencies )
        : base( coreDependencies )
    {
    }

    [HttpPost( "update" )]
    public async Task< IActionResult > Update()
    {
        // The body is read by hand rather than model-bound, so any JSON shape is accepted.
        using var reader = new StreamReader( this.Request.Body );
        var raw = await reader.ReadToEndAsync().ConfigureAwait( false );

        if ( string.IsNullOrWhiteSpace( raw ) )
        {
            return BadRequest( new { error = "Request body is empty. Ensure you send raw JSON and set Content-Type: application/json." } );
        }

        try
        {
            // Objects, arrays and bare scalars all parse successfully.
            var token = Newtonsoft.Json.Linq.JToken.Parse( raw );
            return Ok( token );

        }
        catch ( Newtonsoft.Json.JsonReaderException ex )
        {
            return BadRequest( new { error = "Invalid JSON", message = ex.Message } );
        }
    }
}
