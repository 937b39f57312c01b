/*
 * Defines an authentication handler that, on each call, builds a principal named "User" in the
 * "Admin" role under the current scheme and then returns NoResult, so this scheme authenticates no
 * request on its own.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Security.Claims;
using System.Text.Encodings.Web;
using System.Threading.Tasks;

namespace Attain.Api
{
    /// <summary>
    /// Custom authentication handler for AttainAPI.
    /// </summary>
    public class AttainAuthenticationHandler : AuthenticationHandler<AuthenticationSchemeOptions>
    {
        /// <summary>
        /// Holds no state of its own; all three services go to the base handler, which sets Scheme
        /// before HandleAuthenticateAsync is called.
        /// </summary>
        public AttainAuthenticationHandler(IOptionsMonitor<AuthenticationSchemeOptions> options,
            ILoggerFactory logger, UrlEncoder encoder)
            : base(options, logger, encoder)
        {
        }

        protected override Task<AuthenticateResult> HandleAuthenticateAsync()
        {
            var claims = new[]
            {
                new Claim(ClaimTypes.Name, "User"),
                new Claim(ClaimTypes.Role, "Admin")
            };
            var identity = new ClaimsIdentity(claims, Scheme.Name);
            var principal = new ClaimsPrincipal(identity);
            var ticket = new AuthenticationTicket(principal, Scheme.Name);

            // No credential is checked here, so the ticket is not issued and no request is authenticated.
            return Task.FromResult(AuthenticateResult.NoResult());
        }
    }
}
