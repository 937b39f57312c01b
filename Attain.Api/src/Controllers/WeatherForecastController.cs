/*
 * Sample controller that returns five days of random forecasts, plus three fixed strings that
 * differ only in the authorization each one demands.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Attain.Api.Controllers
{
    [ApiController]
    [Route("api/v{version:apiVersion}/[controller]")]
    public class WeatherForecastController : ControllerBase
    {
        /// <summary>
        /// Ten labels, indexed 0 to 9 by the random pick in Get.
        /// </summary>
        private static readonly string[] Summaries = new[]
        {
        "Freezing", "Bracing", "Chilly", "Cool", "Mild", "Warm", "Balmy", "Hot", "Sweltering", "Scorching"
    };

        private readonly ILogger<WeatherForecastController> _logger;

        public WeatherForecastController(ILogger<WeatherForecastController> logger)
        {
            _logger = logger;
        }

        [HttpGet(Name = "GetWeatherForecast")]
        public IEnumerable<WeatherForecast> Get()
        {
            // Range(1, 5) gives the days 1 through 5 after today. Next(-20, 55) yields -20 to 54
            // because its upper bound is exclusive. The summary is drawn on its own, so it bears
            // no relation to the temperature.
            return Enumerable.Range(1, 5).Select(index => new WeatherForecast
            {
                Date = DateOnly.FromDateTime(DateTime.Now.AddDays(index)),
                TemperatureC = Random.Shared.Next(-20, 55),
                Summary = Summaries[Random.Shared.Next(Summaries.Length)]
            })
            .ToArray();
        }

        /// <summary>
        /// Neither this action nor its class carries an Authorize attribute in the shown code.
        /// </summary>
        [HttpGet("user")]
        public IActionResult Action() => Ok("This is a protected resource.");

        /// <summary>
        /// Access depends on the named policy AdminOnly as it is registered with the authorization
        /// services.
        /// </summary>
        [Authorize(Policy = "AdminOnly")]
        [HttpGet("admin")]
        public IActionResult AdminAction() => Ok("This is an admin-only resource.");

        /// <summary>
        /// The role list is comma-separated, so a user in either the Admin or the Manager role is
        /// let in.
        /// </summary>
        [Authorize(Roles = "Admin,Manager")]
        [HttpGet("manager")]
        public IActionResult ManagerAction() => Ok("This is a resource for admins and managers.");
    }
}
