using Attain.Module.AI.Contract.Models;

namespace Attain.Module.AI.Contract;

public static class GroundingScopeExtensions
{
    /// <summary>
    /// True when the request is narrowed by the panel's precise signal/source picker:
    /// a signal mode other than `SignalsAndChat` with a non-empty signal list, or a
    /// source mode other than `SourcesAndChat` with a non-empty source list.
    /// <para>An `Unlimited` request is never narrowed.</para>
    /// </summary>
    public static bool NarrowsToolsToScope(this ChatCompletionRequest request)
    {
        // Unlimited = "the AI agent has no grounding constraints" — every tool it's been
        // granted is callable, regardless of which modes the worksheet originally
        // suggested.
        if (request.Mode == GroundingMode.Unlimited) return false;

        var precisePickerSelectionNarrows =
            (request.SignalsGrounding is { Mode: not SignalsGroundingMode.SignalsAndChat } signals && signals.SignalIds is { Length: > 0 })
            || (request.SourcesGrounding is { Mode: not SourcesGroundingMode.SourcesAndChat } sources && sources.SourceIds is { Length: > 0 });
        return precisePickerSelectionNarrows;
    }

    /// <summary>
    /// True when every flag of <paramref name="toolScope"/> is set in <paramref name="requestScope"/>
    /// (or when the request scope is General — every tool remains eligible).
    /// </summary>
    public static bool Allows(this GroundingScope requestScope, GroundingScope toolScope) =>
        requestScope == GroundingScope.General || (requestScope & toolScope) == toolScope;

    /// <summary>
    /// True when every flag of the tool's <see cref="ChatToolMode"/> tag is set in the request
    /// scope, the same rule as the scope overload above. A General request allows every tool.
    /// </summary>
    public static bool Allows(this GroundingScope requestScope, ChatToolMode toolMode) =>
        requestScope == GroundingScope.General || ((int)requestScope & (int)toolMode) == (int)toolMode;

    public static string ToTemplateSuffix(this GroundingScope scope) =>
        scope == GroundingScope.General
            ? "General"
            : string.Concat(
                Enum.GetValues<GroundingScope>()
                    .Where(v => v != GroundingScope.General && scope.HasFlag(v))
                    .OrderBy(v => (int)v)
                    .Select(v => v.ToString()));
}
