/*
 * Defines the exception for an expired password, carrying an identity and a correlation identifier
 * alongside the standard message constructors.
 */
namespace Attain.Contract.Exceptions;

public class PasswordExpiredException : Exception
{
    public string Identity { get; set; }

    public string CorrelationIdentifier { get; set; }

    public PasswordExpiredException() { }

    public PasswordExpiredException(string message) : base(message) { }

    public PasswordExpiredException(string message, Exception inner) : base(message, inner) { }
}
