/*
 * Decides whether a chat message asks to look up a person by name. Messages that are empty or that
 * mention another kind of record are rejected first. Otherwise a lookup verb must be followed by a
 * capitalised word or a quoted phrase.
 */
using System.Text.RegularExpressions;

namespace Attain.Module.AI.Core.Utility;

/// <summary>
/// Recognises a plain "named lookup": the user gives a person's name and wants the matching
/// individual(s), e.g. "find" or "who is" followed by a name.
/// </summary>
public static class IndividualLookupIntent
{
    public const string ToolName = "get_individuals";

    private const RegexOptions Options =
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant;

    /// <summary>
    /// The match ignores case, so "Who is" and "LOOKUP" both count, and "look ?up" accepts both
    /// "lookup" and "look up".
    /// </summary>
    private const string LookupVerb =
        @"(find|look ?up|look for|search for|search|locate|show me|who is|who's|whois|is there (a|an|anyone|someone|somebody)( called| named)?|do we have (a|an|anyone|someone|somebody)( called| named)?)";

    // A capitalised name, case sensitive under an otherwise case-insensitive pattern.
    private const string CapitalizedName = @"(?-i:[A-Z][\w'’\-]*)";

    /// <summary>True when the message indicates a named individual lookup.</summary>
    public static bool Asks(string message)
    {
        // Null, empty or whitespace-only input returns false before any pattern runs.
        if (string.IsNullOrWhiteSpace(message))
        {
            return false;
        }

        // Requires a capitalised or quoted name after the verb.

        // Names of other records are never provided through this tool.
        if (OtherRecords.IsMatch(message))
        {
            // This check runs before the name patterns, so "find Sam's tasks" returns false even
            // though "find Sam" alone would match.
            return false;
        }

        // Quoting lets a lowercase name through. For example, find me “sam lee” matches only the
        // quoted pattern, because the unquoted one needs an uppercase first letter.
        return VerbThenName.IsMatch(message) || VerbThenQuotedName.IsMatch(message);
    }

    // A verb followed by a capitalised name, optionally after "the person called".
    private static readonly Regex VerbThenName = new(
        $@"\b{LookupVerb}\s+(me\s+|us\s+)?(the\s+(person|individual|employee|user)\s+(called|named)\s+)?{CapitalizedName}",
        Options);

    // A verb followed by a double quoted name.
    private static readonly Regex VerbThenQuotedName = new(
        $@"\b{LookupVerb}\s+(me\s+|us\s+)?[""“][^""”]{{2,60}}[""”]",
        Options);

    // Other records are handled elsewhere and never by this lookup.
    private static readonly Regex OtherRecords = new(
        @"\b(achievements?|outcomes?|objectives?|goals?|items?|tasks?|notes?|comments?|deliverables?|indicators?|alerts?|departments?|organi[sz]ations?|statuses|link ?types?)\b",
        Options);
}
