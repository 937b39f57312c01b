using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Attain.Module.Sources.Core.Utility
{
    /// <summary>
    /// A page header embedded in extracted text to record the page of origin.
    /// All offsets are absolute character offsets into the extracted text.
    /// </summary>
    /// <param name="PageNumber">1-indexed PDF page number this marker opens.</param>
    /// <param name="StartChar">Line-start offset of the header itself (e.g. "[Page N]").</param>
    /// <param name="ContentStart">Offset where page content begins, never past EndChar.</param>
    /// <param name="EndChar">Offset where the content of this page's section ends (line-start of the next header, or end of text).</param>
    internal readonly record struct PageMarker(int PageNumber, int StartChar, int ContentStart, int EndChar);

    internal static partial class PageMarkerHelper
    {
        // Markers are emitted as their own line: "[Page N]" at the start of a line.
        // RegexOptions.Multiline keeps ^ anchored to real line starts.
        [GeneratedRegex(@"^\[Page (\d+)\]", RegexOptions.Multiline)]
        private static partial Regex MarkerRegex();

        /// <summary>
        /// Parses marker headers out of extracted text. Pure; does not modify text.
        /// <para>
        /// Each marker line is "[Page N]" followed by a line break, so a marker
        /// starts at a line boundary and its content begins as soon as the line ends.
        /// </para>
        /// </summary>
        public static List<PageMarker> Parse(string text)
        {
            if (string.IsNullOrEmpty(text)) return new List<PageMarker>();
            var matches = MarkerRegex().Matches(text);
            if (matches.Count == 0) return new List<PageMarker>();

            var markers = new List<PageMarker>(matches.Count);
            for (int i = 0; i < matches.Count; i++)
            {
                var m = matches[i];
                int pageNumber = int.Parse(m.Groups[1].Value);
                int startChar = m.Index; // m.Index is the start of the line when anchored
                // Consume end-of-line (LF, CRLF, or CR) → start of content.
                int contentStart = m.Index + m.Length;
                if (contentStart < text.Length && text[contentStart] == '\r') contentStart++;
                if (contentStart < text.Length && text[contentStart] == '\n') contentStart++;
                int endChar = i + 1 < matches.Count ? matches[i + 1].Index : text.Length;

                // Clamp so ContentStart never exceeds EndChar.
                if (contentStart > endChar) contentStart = endChar;
                markers.Add(new PageMarker(pageNumber, startChar, contentStart, endChar));
            }
            return markers;
        }

        /// <summary>Number of marker headers in text; used for defensive logging.</summary>
        public static int Count(string text)
        {
            if (string.IsNullOrEmpty(text)) return 0;
            return MarkerRegex().Matches(text).Count;
        }

        /// <summary>Resolves a character offset to its page, or null if no markers exist.</summary>
        public static int? ResolvePage(IReadOnlyList<PageMarker> markers, int offset)
        {
            if (markers.Count == 0) return null;
            foreach (var m in markers)
            {
                if (offset >= m.StartChar && offset < m.EndChar)
                    return m.PageNumber;
            }
            // Offsets outside every marker's range fall back to the last page.
            return markers[markers.Count - 1].PageNumber;
        }
    }
}
