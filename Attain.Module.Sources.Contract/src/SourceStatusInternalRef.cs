namespace Attain.Module.Sources.Contract;

/// <summary>
/// Internal_ref values of the SourceStatusLookup entries.
/// </summary>
public static class SourceStatusInternalRef
{
    public const string Proposed = "32";
    public const string Accepted = "33";
    public const string Rejected = "34";
    public const string Superseded = "35";
    public const string Archived = "36";
}
