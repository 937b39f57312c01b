using Microsoft.IdentityModel.Tokens;

namespace Attain.Api.Configuration;

/// <summary>
/// The key that signs and validates the program's JWTs.
/// </summary>
public interface IJwtKeyProvider
{
    SecurityKey Current { get; }
}
