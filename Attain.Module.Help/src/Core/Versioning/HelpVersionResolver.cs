/*
 * Chooses, for each help page group, the row whose version best fits the running server version,
 * and reports the next newer version text. Resolve groups rows by a trimmed, case-insensitive key.
 * It splits each group into blank-version rows and readable-version candidates using Parse. It
 * then picks the highest candidate not above the running version, falling back to the newest
 * blank-version row.
 */
namespace Attain.Module.Help.Core.Versioning;

/// <summary>
/// Resolves which version of a Help page applies to the running server.
///
/// Rows are grouped per page. A row with a blank version is the current-era
/// page; a row with a readable version applies to servers running that
/// version or later. Rows whose version cannot be read are ignored.
/// </summary>
public static class HelpVersionResolver
{
    /// <summary>
    /// Tries to read <paramref name="text"/> as a version and normalizes it to
    /// the Major.Minor.Build.Revision shape, with missing parts set to 0.
    /// Returns null for unreadable text.
    /// </summary>
    public static Version? Parse(string? text)
    {
        if (string.IsNullOrWhiteSpace(text) || !Version.TryParse(text.Trim(), out var v))
            return null;

        return new Version(v.Major, v.Minor, Math.Max(v.Build, 0), Math.Max(v.Revision, 0));
    }

    /// <summary>
    /// Picks the applicable version per Help group (<paramref name="slugOf"/> is
    /// the group key, null/blank rows have no group). The highest readable
    /// version &lt;= running wins (equal version → the row with the higher id);
    /// when none applies, the current-era row (blank version, highest id) is
    /// used. One row is returned per group, together with the text of the next
    /// newer version, if any.
    /// </summary>
    public static IReadOnlyList<HelpVersionChoice<T>> Resolve<T>(
        IEnumerable<T> rows,
        Func<T, string?> slugOf,
        Func<T, string?> versionOf,
        Func<T, int> idOf,
        Version running) where T : class
    {
        ArgumentNullException.ThrowIfNull(rows);
        ArgumentNullException.ThrowIfNull(running);

        var target = Parse(running.ToString())!;
        var result = new List<HelpVersionChoice<T>>();

        // Rows with a blank key are dropped, and keys differing only in case or surrounding spaces
        // share one group.
        foreach (var group in rows
                       .Where(r => !string.IsNullOrWhiteSpace(slugOf(r)))
                       .GroupBy(r => slugOf(r)!.Trim(), StringComparer.OrdinalIgnoreCase))
        {
            // The unversioned ("current era") row, should one exist — the
            // fallback when no readable version applies.
            T? current = default;
            var hasCurrent = false;

            var candidates = new List<(T Row, Version Parsed, string? Raw)>();
            foreach (var row in group)
            {
                var raw = versionOf(row);
                if (string.IsNullOrWhiteSpace(raw))
                {
                    // Among blank-version rows the highest id wins; with ids 4 and 9, row 9 is
                    // kept.
                    if (!hasCurrent || idOf(row) > idOf(current!))
                    {
                        current = row;
                        hasCurrent = true;
                    }
                    continue;
                }

                // Unreadable text yields null, so such a row is neither chosen nor reported as the
                // next version.
                var parsed = Parse(raw);
                if (parsed is not null)
                    candidates.Add((row, parsed, raw.Trim()));
            }

            // Sorting by version and then id puts the highest id last among equal versions, which
            // LastOrDefault relies on.
            var ordered = candidates
                .OrderBy(c => c.Parsed)
                .ThenBy(c => idOf(c.Row))
                .ToList();

            // With candidates 1.0, 2.0 and 3.0 and running 2.5, this picks 2.0. A default tuple
            // with a null Row means nothing applies.
            var chosen = ordered.LastOrDefault(c => c.Parsed <= target);
            if (chosen.Row is not null)
            {
                // Only a strictly greater version counts as next, so duplicates of 2.0 are skipped
                // and 3.0 is reported.
                var next = ordered.FirstOrDefault(c => c.Parsed > chosen.Parsed);
                result.Add(new HelpVersionChoice<T>(
                    chosen.Row,
                    chosen.Raw,
                    next.Row is null ? null : next.Raw));
            }
            else if (hasCurrent)
            {
                // Every candidate here is newer than running, so the lowest is reported as next. A
                // group with neither a match nor a blank row adds nothing.
                var next = ordered.FirstOrDefault();
                result.Add(new HelpVersionChoice<T>(
                    current!,
                    null,
                    next.Row is null ? null : next.Raw));
            }
        }

        return result;
    }
}
