/*
 * Holds a username and password pair for a sign-in request.
 */
namespace Attain.Api;

public class SignInRequest
{
    public string Username { get; set; }
    public string Password { get; set; }
}
