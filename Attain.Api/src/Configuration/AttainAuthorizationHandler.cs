/*
 * Turns the AttainAccountContext claim into the request's account context. It deserializes the
 * claim's JSON, stores the model in both injected context services and requests remote request
 * metadata, then succeeds. A missing user, missing claim or null model fails the requirement.
 */
using Attain.Contract;
using Attain.Contract.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using System.Linq;
using System.Threading.Tasks;

namespace Attain.Api.Configuration
{
    [Export(typeof(IAuthorizationHandler), DependencyScope.Scoped)]
    public class AttainAuthorizationHandler : AuthorizationHandler<AttainAuthorizationRequirement>, IAuthorizationRequirement
    {
        private readonly IAccountContextService _acs;
        private readonly IAccountContext _acx;

        public AttainAuthorizationHandler(IAccountContextService acs, IAccountContext acx)
        {
            _acs = acs;
            _acx = acx;
        }

        protected override Task HandleRequirementAsync(AuthorizationHandlerContext context, AttainAuthorizationRequirement requirement)
        {
            if (context.User != null)
            {
                // Only the first AttainAccountContext claim is read.
                var attainClaim = context.User.Claims.FirstOrDefault(c => c.Type == "AttainAccountContext");
                if (attainClaim != null)
                {
                    // Malformed JSON makes Newtonsoft throw instead of reaching Fail, while a JSON
                    // null gives a null model and fails.
                    var AccountContextModel = JsonConvert.DeserializeObject<AccountContextModel>(attainClaim.Value);
                    if (AccountContextModel != null)
                    {
                        _acs?.Set(AccountContextModel);
                        _acx?.Service.Set(AccountContextModel);
                        _acs?.TrySetRemoteRequestMetadata();
                        context.Succeed(requirement);
                        return Task.CompletedTask;
                    }
                }
            }

            // Fail marks the whole authorization as failed, even if another handler succeeds.
            context.Fail();
            return Task.CompletedTask;
        }

        public override string ToString()
        {
            return $"{nameof(AttainAuthorizationHandler)}: Requires Attain authorization context.";
        }
    }
}
