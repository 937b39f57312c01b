/*
 * Reads one help article for a chosen release and returns it as markdown inside JSON.
 * OnExecuteAsync normalizes slug and section from the arguments, accepting whole ./help/ links,
 * checks the requested version against the running one, loads the index for that version and finds
 * the article for the caller's role; on a miss it returns up to three suggested articles instead.
 * It then narrows to the requested section and its subsections, builds markdown with Compose and
 * cuts one part with Page, whose nextOffset the caller passes back as offset to continue. The
 * response also carries parent, children, the full section list, release fields and, for what's
 * new, a note on which release the text describes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Attain.Contract.Logging;
using Attain.Module.AI.Core.Help;
using Attain.Module.Help.Contract.Reading;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;

namespace Attain.Module.AI.Core.Tools;

/// <summary>
/// Reads one help article or one section of it. The text goes back as markdown, as the
/// requested product version shows it, and in parts when it is long.
/// </summary>
[Export(typeof(IChatTool))]
public class HelpArticleTool : HelpToolBase
{
    /// <summary>
    /// The slug of the product's what's new article.
    /// </summary>
    public const string WhatsNewSlug = "whats-new";

    private const string Format = "HelpArticle";

    /// <summary>
    /// Characters of composed text per response; longer articles are returned in parts.
    /// </summary>
    public const int ContentCap = 12_000;

    private const int SuggestionCount = 3;

    public HelpArticleTool(ILog log, IHelpReader reader, IHelpCorpusCache cache, Attain.Contract.IAccountContextService accountContext)
        : base(log, reader, cache, accountContext)
    {
    }

    public override string Name => "get_help_article";

    public override string Description =>
        "Reads one Attain help article, or one section of it, as the running product version shows it. "
        + "Pass 'slug' and, for one section, 'section' from a search_help hit or a ./help/ link. "
        + "Set 'whatsNew' true to read what's new; add 'version' (e.g. '7.5.1016') for what changed in "
        + "an earlier release. Answer from the returned content, cite the article as [Title](link) "
        + "with the returned link, and in voice say the article title. A null link means the article is "
        + "shown on its own Attain screen, not in the help library: name it by its title, without a "
        + "link. version.rowVersion is the release the text belongs to; when it is null the text is not "
        + "tied to any release, so never present it as the current release's news. A long article comes "
        + "in parts: pass nextOffset as 'offset' for the rest.";

    public override object GetParametersSchema() => new
    {
        type = "object",
        properties = new
        {
            slug = new
            {
                type = "string",
                description = "The article slug from a search_help hit or a ./help/{slug} link. Required unless 'whatsNew' is true.",
            },
            section = new
            {
                type = "string",
                description = "A section anchor from a hit or from the 'sections' of an earlier read; returns only that section and its subsections.",
            },
            whatsNew = new
            {
                type = "boolean",
                description = "True to read what's new.",
            },
            version = new
            {
                type = "string",
                description = "Read the article as a server running this product version would show it, e.g. '7.5.1016'. Default: the running version. Not newer than the running version.",
            },
            offset = new
            {
                type = "integer",
                description = "Character offset for the next part of a long article; use nextOffset from the previous call. Default 0.",
            },
        },
    };

    public override async Task<string> OnExecuteAsync(string arguments)
    {
        HelpArticleParameters parameters;
        try
        {
            parameters = JsonConvert.DeserializeObject<HelpArticleParameters>(arguments ?? "{}") ?? new HelpArticleParameters();
        }
        catch (JsonException ex)
        {
            return Error(Format, "Invalid parameters: " + ex.Message);
        }

        // whatsNew true replaces any slug that was passed.
        var slug = parameters.WhatsNew
            ? WhatsNewSlug
            : parameters.Slug?.Trim().TrimStart('.', '/');
        // Trimming leading dots and slashes and then this prefix turns "./help/checklists#copy"
        // into "checklists#copy", which the step below splits into slug "checklists" and section
        // "copy".
        if (slug != null && slug.StartsWith("help/", StringComparison.OrdinalIgnoreCase))
        {
            slug = slug.Substring("help/".Length);
        }

        // An anchor riding in the slug ("checklists#copy") reads as the section, so paste-ready
        // ./help/ links work when passed whole.
        string? section = parameters.Section?.Trim().TrimStart('#');
        if (slug != null)
        {
            var hash = slug.IndexOf('#');
            if (hash >= 0)
            {
                // An explicit 'section' argument wins over an anchor in the slug; the anchor is
                // cut off the slug either way.
                section ??= slug.Substring(hash + 1);
                slug = slug.Substring(0, hash);
            }
        }

        // Also reached when a link strips to nothing, such as "./help/" or "#copy".
        if (string.IsNullOrWhiteSpace(slug))
        {
            return Error(Format, "Pass 'slug', or 'whatsNew' true.");
        }

        var version = RunningVersion;
        if (!string.IsNullOrWhiteSpace(parameters.Version))
        {
            var asked = ParseVersion(parameters.Version);
            if (asked == null)
            {
                return Error(Format, $"'{parameters.Version}' is not a product version; pass one like '{RunningVersion}'.");
            }

            // Nothing exists past the running server: a newer version is refused.
            if (asked > ParseVersion(RunningVersion))
            {
                return Error(Format, $"Version {parameters.Version.Trim()} is newer than the running version {RunningVersion}; help for it is not available.");
            }

            // The trimmed text as given, not its parsed form, is what selects the index.
            version = parameters.Version.Trim();
        }

        var isEditor = IsEditor;
        var index = await GetIndexAsync(version);
        var found = index.Find(slug, isEditor);
        // On a miss the slug is searched as words with hyphens turned to spaces ("copy-checklist"
        // as "copy checklist"), hits are collapsed to distinct articles and the first three
        // offered; this error body has its own shape so it can carry them.
        if (found == null)
        {
            // Neighbours the same role is allowed: enough to offer the next try, nothing secret.
            var suggestions = index.Search(new HelpSearchRequest(slug.Replace('-', ' '), null, null, null, isEditor))
                .Select(h => h.Section.Article)
                .Distinct()
                .Take(SuggestionCount)
                .Select(a => new { slug = a.Slug, title = a.Title, link = LinkOf(a.Kind, a.Slug, null) })
                .ToList<object>();
            return JsonConvert.SerializeObject(new
            {
                error = parameters.WhatsNew
                    ? $"Attain help has no what's new article for version {version}."
                    : $"No help article '{slug}'.",
                suggestions,
                envelope = new { format = Format },
            }, Newtonsoft.Json.Formatting.Indented);
        }

        var (article, heading, headSlug) = found.Value;

        // A section that came with the found article is used only when none was asked for.
        section ??= headSlug;

        var sectionsAll = article.Sections;
        if (!string.IsNullOrWhiteSpace(section))
        {
            // Anchors match without case; the article's own spelling is then stored, so the
            // returned section and link use it.
            var at = article.Sections.ToList().FindIndex(s => string.Equals(s.Anchor, section, StringComparison.OrdinalIgnoreCase));
            if (at < 0)
            {
                var wanted = article.Sections.Where(s => s.Anchor != null).Select(s => s.Anchor!).ToList();
                return Error(Format, $"No section '{section}' in '{article.Slug}'. Its sections: {(wanted.Count == 0 ? "none" : string.Join(", ", wanted))}.");
            }

            // The section and every section under it, so the model needs no second fetch for a
            // subsection to follow.
            var head = article.Sections[at];
            section = head.Anchor;
            // Example with sections at levels 1 A, 2 B, 2 C, 1 D: reading A takes A, B and C and
            // stops at D. A level 0 section never stops the run.
            sectionsAll = article.Sections.Skip(at).TakeWhile((s, i) => i == 0 || s.Level > head.Level || s.Level == 0).ToList();
        }
        else
        {
            // A blank section reads the whole article and leaves the link without an anchor.
            section = null;
        }

        // Paging works on the composed text of the selection, so offsets count characters of that
        // text and only line up for the same slug, section and version.
        var content = Compose(sectionsAll);
        // An offset outside the text is clamped; one at or past the end returns an empty body with
        // no nextOffset.
        var offset = Math.Clamp(parameters.Offset, 0, content.Length);
        var (body, nextOffset) = Page(content, offset);
        var parent = index.ParentOf(article, isEditor);
        var record = article.Record;

        string? currency = null;
        // The release note is added both when whatsNew was set and when the what's new slug is
        // read directly.
        if (parameters.WhatsNew || string.Equals(article.Slug, WhatsNewSlug, StringComparison.OrdinalIgnoreCase))
        {
            currency = record.RowVersion == null
                ? "This what's new text is not tied to any release; do not present it as the current release's news."
                : $"This is what's new for release {record.RowVersion}.";
        }

        return JsonConvert.SerializeObject(new
        {
            slug = article.Slug,
            title = article.Title,
            link = LinkOf(article.Kind, article.Slug, section),
            kind = WireKind(article.Kind),
            category = CategoryOf(record.Category),
            tags = record.Tags.Select(t => t.Slug).ToList(),
            heading,
            breadcrumb = article.Breadcrumb,
            parent = parent == null ? null : new { slug = parent.Slug, title = parent.Title },
            children = index.ChildrenOf(article, isEditor).Select(c => new { slug = c.Slug, title = c.Title }).ToList(),
            sections = article.Sections
                .Where(s => s.Anchor != null)
                .Select(s => new { anchor = s.Anchor!, title = s.Title!, level = s.Level })
                .ToList(),
            section,
            content = body,
            length = content.Length,
            offset,
            truncated = nextOffset != null,
            nextOffset,
            modifiedAt = DateTime.SpecifyKind(record.ModifiedAt, DateTimeKind.Utc).ToString("o"),
            version = new
            {
                resolvedFor = index.ResolvedFor,
                rowVersion = record.RowVersion,
                nextVersion = record.NextVersion,
            },
            currency,
            envelope = new { format = Format, generatedAt = DateTime.UtcNow.ToString("o") },
        }, Newtonsoft.Json.Formatting.Indented);
    }

    /// <summary>
    /// The composed text of the given sections in document order: each titled section below the
    /// root gets a # markdown heading of its level, with its text under it.
    /// </summary>
    internal static string Compose(IEnumerable<HelpIndexSection> sections)
    {
        var builder = new StringBuilder();
        foreach (var section in sections)
        {
            // Level 0 and untitled sections add text only, no heading; a level 2 section "Copy"
            // with text "Do X" gives "## Copy\n\nDo X".
            if (section.Level > 0 && section.Title != null)
            {
                builder.Append(new string('#', section.Level)).Append(' ').Append(section.Title).Append("\n\n");
            }

            if (section.Text.Length > 0)
            {
                builder.Append(section.Text).Append("\n\n");
            }
        }

        // The trim drops the final blank line, so the reported length counts only content.
        return builder.ToString().TrimEnd();
    }

    /// <summary>
    /// Cuts to the response cap at a line edge when one is near, so paging resumes cleanly at the
    /// next offset. Returns the content and the offset of the next part, or null at the end.
    /// </summary>
    internal static (string Content, int? NextOffset) Page(string content, int offset)
    {
        // When the rest fits in the cap it all goes back with a null NextOffset, which also covers
        // an offset equal to the length.
        if (content.Length - offset <= ContentCap)
        {
            return (content.Substring(offset), null);
        }

        var end = offset + ContentCap;
        // Searches backward from the last character of the budget across the whole window, down to
        // offset.
        var newline = content.LastIndexOf('\n', end - 1, ContentCap);
        // Line edges only when one is reasonably near; otherwise cut where the budget says, so a
        // paragraph-long article can still page.
        if (newline > offset + ContentCap / 2)
        {
            // Example: offset 0, 30,000 characters, last newline in the window at 11,990: the cut
            // falls after it at 11,991, which becomes the next offset. A last newline at 3,000 is
            // below the 6,000 halfway mark, so the cut stays at 12,000.
            end = newline + 1;
        }

        return (content[offset..end], end);
    }

    private static Version? ParseVersion(string? text)
    {
        if (string.IsNullOrWhiteSpace(text) || !Version.TryParse(text.Trim(), out var parsed))
        {
            return null;
        }

        return new Version(parsed.Major, parsed.Minor, Math.Max(parsed.Build, 0), Math.Max(parsed.Revision, 0));
    }
}

/// <summary>
/// Absent Offset and WhatsNew default to 0 and false; Slug is ignored when WhatsNew is true.
/// </summary>
public class HelpArticleParameters
{
    [JsonProperty("slug")]
    public string? Slug { get; set; }
    [JsonProperty("section")]
    public string? Section { get; set; }
    [JsonProperty("whatsNew")]
    public bool WhatsNew { get; set; }
    [JsonProperty("version")]
    public string? Version { get; set; }
    [JsonProperty("offset")]
    public int Offset { get; set; }
}
