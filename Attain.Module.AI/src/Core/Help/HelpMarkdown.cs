/*
 * Turns help-page Markdown into data the assistant can navigate and read. Split walks the lines
 * once, tracks whether it is inside a code fence, and cuts the page at H1-H4 headings. Each cut
 * takes a unique anchor from one GithubSlugger per page, so repeated titles get numbered suffixes.
 * The collected body is cleaned by Normalize before it becomes a HelpMarkdownSection, and
 * PlainText strips inline markup from titles before they are slugged. ParseRedirect stands apart:
 * it recognises pages that only point elsewhere.
 */
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace Attain.Module.AI.Core.Help;

public static class HelpMarkdown
{
    // Only level-1..4 headings are navigation: the H5/H6 sub-headings are
    // folded into their H4 section.
    public const int SectionLevel = 4;

    /// <summary>
    /// Matches only at the start of the trimmed content; "$REDIRECT=setup#install" gives group 1
    /// "setup" and group 2 "install", and without a hash group 2 does not succeed.
    /// </summary>
    private static readonly Regex RedirectPattern = new(@"^\$REDIRECT=([a-zA-Z0-9-]+)(?:#([a-zA-Z0-9-]+))?", RegexOptions.Compiled);
    /// <summary>
    /// Allows up to three leading spaces, then one to six hashes and at least one blank; a trailing
    /// run of closing hashes is dropped, so "## Save ##" gives level 2 and the text "Save".
    /// </summary>
    private static readonly Regex AtxHeading = new(@"^ {0,3}(#{1,6})[ \t]+(.*?)(?:[ \t]+#+)?[ \t]*$", RegexOptions.Compiled);
    private static readonly Regex Fence = new(@"^ {0,3}(```|~~~)", RegexOptions.Compiled);
    private static readonly Regex TocLine = new(@"^\s*(\[\[_TOC_\]\]|\[TOC\])\s*$", RegexOptions.IgnoreCase | RegexOptions.Compiled);
    private static readonly Regex Image = new(@"!\[([^\]]*)\]\(([^)\s]*)(?:\s+""([^""]*)"")?\)", RegexOptions.Compiled);
    /// <summary>
    /// The lookbehind skips image syntax, and targets already under ./help/, ./ach/ or ./ind/ are
    /// excluded, so they are left unchanged.
    /// </summary>
    private static readonly Regex LocalLink = new(@"(?<!!)\[([^\]]*)\]\(\./(?!help/|ach/|ind/)([^)\s#]+)(#[^)\s]*)?\)", RegexOptions.Compiled);
    private static readonly Regex HtmlTag = new(@"</?[a-zA-Z][^>]*>", RegexOptions.Compiled);
    private static readonly Regex BlockQuote = new(@"^[ \t]*>[ \t]?", RegexOptions.Multiline | RegexOptions.Compiled);
    private static readonly Regex ManyBlankLines = new(@"\n{3,}", RegexOptions.Compiled);
    private static readonly Regex QuotePrefix = new(@"^\s*(>\s?)+", RegexOptions.Compiled);
    /// <summary>
    /// The alternatives are tried in order: a link or image (group 1 keeps its label), inline code
    /// (group 2 keeps its content), an HTML tag, or a single emphasis or escape character.
    /// </summary>
    private static readonly Regex InlineMarkup = new(@"!?\[([^\]]*)\]\([^)]*\)|`([^`]*)`|<[^>]+>|[*_~\\]", RegexOptions.Compiled);

    /// <summary>
    /// A help file whose body starts with <c>$REDIRECT=name</c>
    /// re-points at another page (optionally at an anchor within it).
    /// </summary>
    public static (string Target, string Anchor)? ParseRedirect(string content)
    {
        var match = RedirectPattern.Match((content ?? string.Empty).Trim());
        if (!match.Success) return null;
        // A null anchor means the redirect targets the whole page.
        var anchor = match.Groups[2].Success && match.Groups[2].Value.Length > 0
            ? match.Groups[2].Value
            : null;
        return (match.Groups[1].Value, anchor);
    }

    /// <summary>
    /// Splits normalised Markdown into the page's own H1-H4 sections, in document
    /// order. Anything before the first heading (or the whole body when there are
    /// no headings) travels with an anchorless section. Deeper headings (H5/H6)
    /// stay folded into their parent section's text. Fence-aware, using GitHub
    /// heading slugs for the anchors.
    /// </summary>
    public static IReadOnlyList<HelpMarkdownSection> Split(string? content)
    {
        // Line endings are unified first, so a lone carriage return still ends a line and none is
        // left inside a title.
        var lines = (content ?? string.Empty).Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
        // There is one slugger per call, because anchors only need to be unique within a page and
        // a fresh instance restarts the duplicate counters.
        var slugger = new GithubSlugger();
        var sections = new List<HelpMarkdownSection>();
        string? currentAnchor = null;
        string? currentTitle = null;
        var currentLevel = 0;
        var body = new StringBuilder();

        // Writes the buffered body under the heading that opened it and empties the buffer; it
        // must run before the current heading fields are overwritten.
        void Flush()
        {
            // The empty preamble of a page that opens with a heading is dropped;
            // headings always survive, so they can still be found and opened.
            var text = Normalize(body.ToString());
            if (currentAnchor != null || text.Length > 0)
            {
                sections.Add(new HelpMarkdownSection(currentAnchor, currentTitle, currentLevel, text));
            }

            body.Clear();
        }

        var inFence = false;
        foreach (var line in lines)
        {
            // Fence lines are kept verbatim in whichever section is open - the
            // closing one included.
            if (Fence.IsMatch(line))
            {
                // Any fence line flips the state, whether it opens or closes a block, so a "#"
                // line inside code is never taken as a heading.
                inFence = !inFence;
                body.Append(line).Append('\n');
                continue;
            }

            // Headings quoted by a blockquote carry `> #`, so strip the quote
            // before recognising it.
            var heading = inFence ? null : AtxHeading.Match(QuotePrefix.Replace(line, string.Empty));
            if (heading != null && heading.Success)
            {
                var level = heading.Groups[1].Value.Length;
                var title = PlainText(heading.Groups[2].Value);
                // The slug is taken before the level check, so H5 and H6 headings also reserve
                // their anchors; with two "Notes" headings the second gets "notes-1" even when the
                // first was an H5.
                var anchor = slugger.Slug(title);
                if (level <= SectionLevel)
                {
                    // The previous section is closed with its own title and level, and the heading
                    // line itself is not kept in any body.
                    Flush();
                    currentAnchor = anchor;
                    currentTitle = title;
                    currentLevel = level;
                    continue;
                }
            }

            // Deeper headings and ordinary lines go into the body unchanged, quote prefix
            // included; Normalize strips the quote markers later.
            body.Append(line).Append('\n');
        }

        // Closes the last open section; a page without headings yields one section with a null
        // anchor and level 0, or no section at all when its text is empty.
        Flush();
        return sections;
    }

    /// <summary>
    /// Reduces editor Markdown to readable portable Markdown: images degrade to a
    /// text placeholder, local links point at the help page form, and the editor's
    /// HTML tags, table-of-contents markers, quote prefixes and bullet markers are
    /// removed, with runs of blank lines collapsed.
    /// </summary>
    public static string Normalize(string? markdown)
    {
        var lines = (markdown ?? string.Empty)
            .Replace("\r\n", "\n")
            .Replace('\r', '\n')
            .Split('\n')
            .Where(line => !TocLine.IsMatch(line));

        var text = string.Join("\n", lines);
        text = BlockQuote.Replace(text, string.Empty);
        // The label is the alt text, else the quoted title, else nothing: ![](chart.png "Sales")
        // becomes "[image: Sales]" and ![](a.png) becomes "[image]".
        text = Image.Replace(text, m =>
        {
            var label = !string.IsNullOrWhiteSpace(m.Groups[1].Value)
                ? m.Groups[1].Value
                : m.Groups[3].Success && !string.IsNullOrWhiteSpace(m.Groups[3].Value)
                    ? m.Groups[3].Value
                    : null;
            return label != null ? $"[image: {label.Trim()}]" : "[image]";
        });
        // For example, [Setup](./setup#step-2) becomes [Setup](./help/setup#step-2).
        text = LocalLink.Replace(text, m => $"[{m.Groups[1].Value}](./help/{m.Groups[2].Value}{m.Groups[3].Value})");
        // <br/> and friends carry layout, not content.
        text = HtmlTag.Replace(text, string.Empty);
        // Decoding comes after tag removal, so an escaped &lt;b&gt; survives as visible text
        // instead of being stripped as a tag.
        text = WebUtility.HtmlDecode(text).Replace('\u00A0', ' ').Replace("●", string.Empty);

        text = string.Join("\n", text.Split('\n').Select(line => line.TrimEnd()));
        // Trailing spaces are trimmed first, so whitespace-only lines are empty and any run of
        // three or more newlines collapses to a single blank line.
        text = ManyBlankLines.Replace(text, "\n\n");
        return text.Trim('\n', ' ');
    }

    /// <summary>Heading/source text with its Markdown formatting and entities removed.</summary>
    public static string PlainText(string? markdown)
    {
        // Link text and code content are kept, tags and the characters *, _, ~ and \ are removed,
        // and entities are then decoded: "[Open](./a) *now* &amp; `Save`" gives "Open now & Save".
        return WebUtility.HtmlDecode(InlineMarkup.Replace(
            markdown ?? string.Empty,
            m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Success ? m.Groups[2].Value : string.Empty)).Trim();
    }
}

/// <summary>
/// One H1-H4 section of a help page: its heading anchor, heading text, heading
/// level, and the normalised body that runs up to the next heading of H4 or
/// shallower (deeper sub-headings stay folded into this text).
/// </summary>
/// <param name="Anchor">The slug the section is reachable by; null for a page's opening content that precedes its first heading.</param>
/// <param name="Title">Plain heading text, null without a heading.</param>
/// <param name="Level">The heading level, 1-4; 0 for that opening content.</param>
/// <param name="Text">Normalised section body.</param>
public sealed record HelpMarkdownSection(
    string? Anchor,
    string? Title,
    int Level,
    string Text);

/// <summary>
/// The GitHub heading-id algorithm the help markdown is written for: fragments
/// match GitHub's rendering, and duplicate headings get numeric suffixes. The
/// instance keeps a page's occurrence counts.
/// </summary>
public sealed class GithubSlugger
{
    /// <summary>
    /// Counts how many repeats of each base slug have been handed out; every returned id is also
    /// stored with count 0, so a later heading whose own slug equals it is pushed on to a suffix.
    /// </summary>
    private readonly Dictionary<string, int> _occurrences = new(StringComparer.Ordinal);

    /// <summary>
    /// Lowercases the text, turns each space into a hyphen and keeps only hyphens, underscores,
    /// letters, digits and combining marks: "What's New?" becomes "whats-new" and "C# &amp; .NET"
    /// becomes "c--net".
    /// </summary>
    public static string SlugOf(string? value)
    {
        var normalized = (value ?? string.Empty).ToLowerInvariant();
        var slug = new StringBuilder();
        foreach (var ch in normalized)
        {
            if (ch == ' ')
            {
                slug.Append('-');
            }
            else if (ch == '-' || ch == '_' || char.IsLetterOrDigit(ch) || IsMark(ch))
            {
                slug.Append(ch);
            }
        }

        return slug.ToString();
    }

    /// <summary>
    /// The next anchor for this heading text: the base slug, then
    /// <c>-1</c>, <c>-2</c>... for repeats - or base-shaped ids the page
    /// already handed out - so an anchor is always unique within the page.
    /// </summary>
    public string Slug(string? value)
    {
        var slug = SlugOf(value);
        var candidate = slug;
        // Example: after "Intro" and "Intro 1" have produced "intro" and "intro-1", a second
        // "Intro" raises the counter to 1, finds "intro-1" taken, raises it to 2 and returns
        // "intro-2".
        while (_occurrences.ContainsKey(candidate))
        {
            _occurrences[slug]++;
            candidate = $"{slug}-{_occurrences[slug]}";
        }

        _occurrences[candidate] = 0;
        return candidate;
    }

    /// <summary>
    /// Combining marks are kept, so a letter written as a base character plus a mark keeps both
    /// parts in the slug.
    /// </summary>
    private static bool IsMark(char ch) => System.Globalization.CharUnicodeInfo.GetUnicodeCategory(ch) is
        System.Globalization.UnicodeCategory.NonSpacingMark or
        System.Globalization.UnicodeCategory.SpacingCombiningMark or
        System.Globalization.UnicodeCategory.EnclosingMark;
}
