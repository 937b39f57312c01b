using Asp.Versioning;
using Attain.Api.Configuration;
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Primitives;
using Newtonsoft.Json;
using System.Diagnostics.CodeAnalysis;
using System.IdentityModel.Tokens.Jwt;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text.Encodings.Web;
using System.Text.Json;
using Microsoft.IdentityModel.Tokens;

namespace Attain.Api.Controllers
{
    [ApiController]
    [Route("api/v{version:apiVersion}/[controller]")]
    [ApiVersion("1.2")]
    public class SignInController(ExportFactory<ICoreServices> coreServices, Core.CoreDependencies coreDependencies) : AttainController(coreServices, coreDependencies)
    {
        [HttpPost]
        [LogException("sign in user '{request.Username}'")]
        public async Task<IActionResult> SignIn([FromBody] SignInRequest request)
        {
            var context = await Core.Authentication.SignInAsync(request.Username, request.Password);

            return Ok(new { Token = AttainJwtGenerator.Generate(context) });
        }

        [HttpPost("test")]
        [LogException("test sign in for user '{request.Username}'")]
        public IActionResult Test([FromBody] SignInRequest request)
        {
            var testSignInEnabled = false;
#if DEBUG
            testSignInEnabled = true;
#endif
            if (testSignInEnabled && request.Username == "string" && request.Password == "string")
            {
                var context = new AccountContextModel
                {
                    // User info
                    Id = 1,
                    Title = "Test User",
                    ShortTitle = "Test",
                    Name = "support@company.example",

                    // Individual info
                    IndividualId = 0,
                    IndividualActive = true,
                    IndividualFirstName = "Test",

                    // Roles
                    RoleId = (int)Contract.Enums.Role.Viewer,
                    Role = nameof(Contract.Enums.Role.Viewer),

                    UniqueId = Guid.NewGuid()
                };

                var accountString = JsonConvert.SerializeObject(context);
                var claims = new Claim[]
                {
                    new(ClaimTypes.Name, request.Username),
                    new(ClaimTypes.Role, nameof(Contract.Enums.Role.Viewer)),
                    new("AttainAccountContext", accountString)
                };

                var signingCredentials = new SigningCredentials(Sfx.Resolve<IJwtKeyProvider>().Current, SecurityAlgorithms.HmacSha256);
                var token = new JwtSecurityToken(claims: claims, expires: DateTime.Now.AddMinutes(30), signingCredentials: signingCredentials);

                return Ok(new { Token = new JwtSecurityTokenHandler().WriteToken(token) });
            }
            else
            {
                return Unauthorized();
            }
        }
    }
}
