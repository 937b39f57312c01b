/*
 * Sample endpoints that echo the route id and the p2 and p3 values back as text, one over GET and
 * one over PUT.
 */
using Microsoft.AspNetCore.Mvc;

namespace Attain.Api.Controllers
{
    [ApiController]
    [Route("api/v{version:apiVersion}/[controller]")]
    public class TestController : ControllerBase {
        /// <summary>
        /// p2 and p3 are not in the route template, so they bind from the query string.
        /// </summary>
        [HttpGet("g/{id}")]
        public IActionResult G(string id, string p2, string p3) => Ok($"ID={id},\nP2='{p2}',\nP3='{p3}'\n");

        [HttpPut("p/{id}")]
        public IActionResult P(string id, string p2, string p3) => Ok($"ID={id},\nP2='{p2}',\nP3='{p3}'\n");
    }
}
