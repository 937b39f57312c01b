/*
 * Immutable records that carry chat search data from matched message to scored hit to grouped
 * result, plus excerpt windows of nearby messages.
 */
using System;
using System.Collections.Generic;

namespace Attain.Module.AI.Core.Chats;

/// <summary>
/// FileName defaults to null, so callers may leave it out when building a candidate.
/// </summary>
public sealed record ChatCandidate(int SessionId, int MessageId, string Speaker, string Text, DateTime At, string MatchedIn, string? FileName = null);

public sealed record ChatSearchHit(ChatCandidate Candidate, double Score, string Snippet);

public sealed record ChatSearchResult(IReadOnlyList<ChatSearchHit> Hits,
                                       IReadOnlyDictionary<int, ChatSessionInfo> Sessions,
                                       int SearchedMessages);

public sealed record ChatExcerptMessage(int MessageId, string Speaker, string Content, DateTime At, IReadOnlyList<string> Tools);

/// <summary>
/// Record equality compares the Messages list by reference, so two windows are equal only when they
/// share the same list instance and neighbour ids.
/// </summary>
public sealed record ChatExcerptWindow(IReadOnlyList<ChatExcerptMessage> Messages, int? PreviousMessageId, int? NextMessageId);
