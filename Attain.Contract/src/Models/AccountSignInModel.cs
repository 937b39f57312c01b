/*
 * Defines the sign-in request shapes. Each one extends DeviceSignInModel, so it carries the device
 * name, token and DeviceType. The shapes are identity validation, name-and-password sign-in, and
 * token sign-in with an issue time. UriResponseModel stands apart and returns the SSO URL, support
 * email and welcome paragraphs.
 */
using Attain.Contract.Enums;

namespace Attain.Contract.Models;

public class DeviceSignInModel
{
    public string Name { get; set; }
    public string Token { get; set; }

    public DeviceType DeviceType { get; set; }
}
public class IdentityValidationModel: DeviceSignInModel
{
    public string Identity { get; set; }
    public bool Sole { get; set; }
}

public class SignInModel : DeviceSignInModel
{
    public string AccName { get; set; }
    public string AccPassword { get; set; }
    public bool ForceSql { get; set; }
}

public class TokenSignInModel : DeviceSignInModel
{
    public int Id { get; set; }
    public string AccName { get; set; }
    public DateTime IssueTime { get; set; } 

}

public class UriResponseModel
{
    public string SsoUrl { get; set; }
    public string SupportEmail { get; set; }
    public string[] SignInWelcomeParagraphs { get; set; }
}
