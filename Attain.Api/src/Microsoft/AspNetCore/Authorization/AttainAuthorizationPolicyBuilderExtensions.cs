using Attain.Api.Configuration;

namespace Microsoft.AspNetCore.Authorization
{
    /// <summary>
    /// Attain-specific extensions for <see cref="AuthorizationPolicyBuilder"/>.
    /// </summary>
    static public class AttainAuthorizationPolicyBuilderExtensions
    {
        private static readonly AttainAuthorizationRequirement _attainAuthorizationRequirement = new AttainAuthorizationRequirement();

        /// <summary>
        /// Adds a <see cref="AttainAuthorizationRequirement"/> to the current instance, which
        /// performs the additional verifications required in Attain's specific integration
        /// according to application's configuration.
        /// </summary>
        /// <param name="builder">The current <see cref="AuthorizationPolicyBuilder" />.</param>
        /// <returns>A reference to this instance after the operation has completed.</returns>
        public static AuthorizationPolicyBuilder RequireAttainAuthenticationContext(this AuthorizationPolicyBuilder builder)
        {
            builder.Requirements.Add(_attainAuthorizationRequirement);
            return builder;
        }
    }
}
