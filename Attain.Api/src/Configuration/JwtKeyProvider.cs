using System.Text;
using Attain.Contract;
using Microsoft.IdentityModel.Tokens;

namespace Attain.Api.Configuration;

/// <summary>
/// Sources the JWT signing key from configuration. A single key shared by every machine makes
/// this idempotent — replicas validate each other's tokens with no coordination. There is no
/// automatic rotation, by design: the key does not change unless someone changes it, and the
/// needed configuration surface area is a single config property. Changing the key invalidates
/// all outstanding JWTs, which is the intended lever for bulk token revocation.
/// </summary>
public class JwtKeyProvider : IJwtKeyProvider
{
    private const int MinKeyBytes = 32;

    public SecurityKey Current { get; }

    public JwtKeyProvider(AttainSettings settings)
    {
        var configured = settings.Authentication?.JwtKey;

        if (string.IsNullOrWhiteSpace(configured))
        {
            throw new InvalidOperationException(
                "Attain:Authentication:JwtKey is not configured. " +
                "Generate a 32-byte random value (e.g. `openssl rand -hex 32`) and set it in appsettings for this environment. " +
                "All machines in a pool must share the same value.");
        }

        var bytes = TryDecode(configured);

        if (bytes.Length < MinKeyBytes)
        {
            throw new InvalidOperationException(
                $"Attain:Authentication:JwtKey is too short: decoded to {bytes.Length} bytes, " +
                $"need at least {MinKeyBytes}. Use a 32-byte random value.");
        }

        Current = new SymmetricSecurityKey(bytes);
    }

    private static byte[] TryDecode(string value)
    {
        byte[] hex = null;
        if (value.Length % 2 == 0 && value.All(Uri.IsHexDigit))
        {
            try { hex = Convert.FromHexString(value); } catch { }
        }

        byte[] base64 = null;
        try { base64 = Convert.FromBase64String(value); } catch { /* not valid base64 */ }

        var utf8 = Encoding.UTF8.GetBytes(value);

        // Prefer hex, then base64, then the raw text.
        return hex ?? base64 ?? utf8;
    }
}
