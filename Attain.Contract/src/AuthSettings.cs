/*
 * Sign-in settings: three flags choosing single sign-on, ADFS, or combined SSO and SQL sign-in.
 * Also optional Azure AD and ADFS sections, mobile callback addresses and a JWT key.
 */
using System.Collections.Generic;

namespace Attain.Contract
{
    public class AuthenticationSettings
    {
        public bool SingleSignOn { get; set; }
        public bool UseAdfs { get; set; }
        public bool SSOAndSQLSignIn { get; set; }

        public AzureAdSettings? AzureAd { get; set; }
        public AdfsSettings? Adfs { get; set; }

        /// <summary>
        /// Maps a key to a callback URI. It is null when not configured, so lookups must check for
        /// null first.
        /// </summary>
        public Dictionary<string, string>? MobileCallbackUris { get; set; }

        public string? JwtKey { get; set; }
    }

    public class AzureAdSettings
    {
        public string? ClientId { get; set; }
        public string? TenantId { get; set; }
        public string? RedirectUri { get; set; }
        public string? Authority { get; set; }
        public string? Audience { get; set; }
        /// <summary>
        /// Base address of the token issuer, followed by <see cref="TenantId"/>: the issuer the tokens must name, whose
        /// discovery/keys sign them. Defaults to the public host; a local stand-in is reached by setting it.
        /// </summary>
        public string? LoginBaseUrl { get; set; } = "https://login.microsoftonline.com/";
    }

    public class AdfsSettings
    {
        public string? MetadataUrl { get; set; }
        public string? Realm { get; set; }
        public string? ReplyUrl { get; set; }
        public string? StsEndpoint { get; set; }
    }
}
