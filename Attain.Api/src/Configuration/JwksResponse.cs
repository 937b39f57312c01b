/*
 * Shapes for a JSON Web Key Set response, filled by Newtonsoft in GetJwks; the shown code reads
 * only Kid, N and E when verifying Azure AD signatures.
 */
using System.Collections.Generic;

namespace Attain.Api.Configuration
{
    public class JwksResponse
    {
        /// <summary>
        /// Keys stays null when the response lacks it, and GetJwks turns that into an exception.
        /// </summary>
        public List<JsonWebKey> Keys { get; set; } = null!;
    }

    public class JsonWebKey
    {
        public string? Kid { get; set; }
        public string? Kty { get; set; }
        public string? Use { get; set; }
        public string? N { get; set; }
        public string? E { get; set; }
        public string[]? X5c { get; set; }
        public string? X5t { get; set; }
        public string? cloud_instance_name { get; set; }
        public string? CloudInstanceName { get; set; }
        public string? Issuer { get; set; }
    }
}
