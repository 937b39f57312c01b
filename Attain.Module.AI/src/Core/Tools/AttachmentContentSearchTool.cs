/*
 * Keyword search over the text of one attachment: every keyword is looked up on its own (case
 * does not matter), each hit opens a window of text around it, overlapping windows are joined,
 * and the windows holding the most distinct keywords come first.
 */
namespace Attain.Module.AI.Core.Tools;

public static class AttachmentContentSearchTool
{
    /// <summary>One excerpt of the attachment text around keyword hits.</summary>
    public sealed record ContentMatch(int Position, string Excerpt, IReadOnlyList<string> MatchedKeywords);

    /// <summary>
    /// Returns at most <paramref name="maxResults"/> excerpts of about <paramref name="excerptLength"/>
    /// characters around the hits of the space-separated keywords of <paramref name="query"/>.
    /// </summary>
    public static List<ContentMatch> SearchContent(string text, string query, int maxResults, int excerptLength)
    {
        var results = new List<ContentMatch>();
        if (string.IsNullOrEmpty(text) || string.IsNullOrWhiteSpace(query) || maxResults <= 0)
            return results;

        var keywords = query.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)
            .Select(k => k.Trim().ToLowerInvariant())
            .Where(k => k.Length > 0)
            .Distinct()
            .ToList();
        int half = Math.Max(excerptLength, 50) / 2;

        // Windows around every hit, in text order.
        var windows = new List<(int Start, int End)>();
        foreach (var keyword in keywords)
        {
            int at = 0;
            while ((at = text.IndexOf(keyword, at, StringComparison.OrdinalIgnoreCase)) >= 0)
            {
                windows.Add((Math.Max(0, at - half), Math.Min(text.Length, at + keyword.Length + half)));
                at += keyword.Length;
            }
        }
        if (windows.Count == 0)
            return results;

        // Overlapping windows are joined.
        windows.Sort((a, b) => a.Start.CompareTo(b.Start));
        var merged = new List<(int Start, int End)> { windows[0] };
        foreach (var window in windows.Skip(1))
        {
            var last = merged[^1];
            if (window.Start <= last.End)
                merged[^1] = (last.Start, Math.Max(last.End, window.End));
            else
                merged.Add(window);
        }

        return merged
            .Select(w =>
            {
                var excerpt = text.Substring(w.Start, w.End - w.Start);
                var matched = keywords.Where(k => excerpt.Contains(k, StringComparison.OrdinalIgnoreCase)).ToList();
                return new ContentMatch(w.Start,
                    (w.Start > 0 ? "..." : string.Empty) + excerpt.Trim() + (w.End < text.Length ? "..." : string.Empty),
                    matched);
            })
            .OrderByDescending(m => m.MatchedKeywords.Count)
            .ThenBy(m => m.Position)
            .Take(maxResults)
            .ToList();
    }
}
