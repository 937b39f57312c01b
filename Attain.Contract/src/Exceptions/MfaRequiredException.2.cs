/*
 * Defines the exception for a required second factor and two extensions that carry its two flags
 * through a plain Exception's Data dictionary and back.
 */
namespace Attain.Contract.Exceptions;

public class MfaRequiredException : Exception
{
    public bool CodeByEmailEnabled { get; set; }

    public bool ConfigureAppRequired { get; set; }

    public MfaRequiredException() { }
    public MfaRequiredException(string message) : base(message) { }
    public MfaRequiredException(string message, Exception inner) : base(message, inner) { }
}

public static class MfaRequiredExceptionExtensions
{
    /// <summary>
    /// Moves both flags into Data under the property names, so they survive where only a base
    /// Exception is kept.
    /// </summary>
    public static Exception AsException(this MfaRequiredException source) => new(source.Message, source.InnerException)
    {
        Source = source.Source,
        Data =
        {
            { nameof(MfaRequiredException.CodeByEmailEnabled), source.CodeByEmailEnabled },
            { nameof(MfaRequiredException.ConfigureAppRequired), source.ConfigureAppRequired },
        }
    };

    public static MfaRequiredException? AsMfaRequiredException(this Exception? source)
    {
        if (source is null)
            return null;

        // Expects both keys exactly as AsException writes them; if a key is missing, the bool cast
        // throws.
        return new(source.Message, source.InnerException)
        {
            CodeByEmailEnabled = (bool)source.Data[nameof(MfaRequiredException.CodeByEmailEnabled)]!,
            ConfigureAppRequired = (bool)source.Data[nameof(MfaRequiredException.ConfigureAppRequired)]!,
            Source = source.Source,
        };
    }
}
