namespace Attain.Module.AI.Core.Chats
{
    /// <summary>
    /// Caller-facing search request.
    /// </summary>
    public sealed record ChatSearchRequest(
        int AccountId,
        int IndividualId,
        int? CurrentSessionId,
        string? Query,
        DateTime? From,
        DateTime? ToExclusive,
        ChatSearchScope Scope,
        bool IncludeHidden);

    /// <summary>
    /// Lightweight metadata returned by session searches.
    /// </summary>
    public sealed record ChatSessionInfo(
        int Id,
        string Title,
        string Owner,
        string MyRole,
        bool Hidden,
        string GroundingScope);
}
