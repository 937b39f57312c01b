namespace Attain.Module.Sources.Core;

/// <summary>
/// Raised when the checksum a caller sends with a change no longer matches the stored record
/// (the record was changed or is not the one the caller saw).
/// </summary>
public class DataConflictException : AttainException
{
    public DataConflictException(string message)
        : base(message)
    {
    }
}
