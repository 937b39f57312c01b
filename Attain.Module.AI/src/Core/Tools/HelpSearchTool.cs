/*
 * Turns the assistant's JSON arguments into one search of the help index for the running version:
 * kind, tags, limit and skip are checked and normalized, the ranked hits are paged here in memory,
 * and the shared envelope comes back with the running version and category and tag facets added to
 * its metadata. The caller's editor role is read once and passed to both the search and the facet
 * count, so hits and counts are drawn for the same audience. HelpSearchParameters is the shape the
 * arguments deserialize into.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Attain.Contract.Logging;
using Attain.Module.AI.Core.Help;
using Attain.Module.Help.Contract.Reading;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;

namespace Attain.Module.AI.Core.Tools;

/// <summary>
/// Finds Attain's own help: the product articles, what a screen or field means, and why an
/// action is not allowed. It only retrieves; the assistant reads the best hit afterwards.
/// </summary>
[Export(typeof(IChatTool))]
public class HelpSearchTool : HelpToolBase
{
    private const string Format = "HelpSearch";
    private const int DefaultLimit = 5;
    private const int MaxLimit = 10;

    /// <summary>
    /// Case-insensitive map from the wire kind to the filter passed to the search; "any" maps to
    /// null, which means no kind filter. Its keys also build the schema's enum and the unknown-kind
    /// error list, so a kind added here shows up in both.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, HelpKind?> Kinds =
        new Dictionary<string, HelpKind?>(StringComparer.OrdinalIgnoreCase)
        {
            ["any"] = null,
            ["article"] = HelpKind.Article,
            ["screen"] = HelpKind.Screen,
            ["inline"] = HelpKind.Inline,
        };

    public HelpSearchTool(ILog log, IHelpReader reader, IHelpCorpusCache cache, Attain.Contract.IAccountContextService accountContext)
        : base(log, reader, cache, accountContext)
    {
    }

    public override string Name => "search_help";

    public override string Description =>
        "Searches Attain's own help (the product help, the same for every tenant) and returns the "
        + "sections that best answer a question about using Attain: how to do something, what a screen, "
        + "field or term means, why an action is not allowed, what changed. Pass the user's question as "
        + "'query'. Read the best hit with get_help_article before answering and cite it as "
        + "[Title](link) using the hit's link. A null link means the article is shown on its own Attain "
        + "screen, not in the help library: name it by its title, without a link. Without a query, "
        + "'category' or 'tags' browses the help, and the result's metadata.facets list the help "
        + "categories and tags with article counts, which answers 'what help is there'. Help describes "
        + "Attain's default behavior; the tenant's own statuses, item types and other vocabulary come "
        + "only from get_reference_data and win when they differ. When no hit answers the question, "
        + "say that Attain help has no article for it and do not invent steps.";

    public override object GetParametersSchema() => new
    {
        type = "object",
        properties = new
        {
            query = new
            {
                type = "string",
                description = "The user's question or key words. Optional when 'category' or 'tags' is given.",
            },
            category = new
            {
                type = "string",
                description = "A category slug from metadata.facets.categories of an earlier result, to search or browse one category.",
            },
            tags = new
            {
                type = "array",
                items = new { type = "string" },
                description = "Tag slugs from metadata.facets.tags; matches articles with any of them.",
            },
            kind = new
            {
                type = "string",
                @enum = Kinds.Keys.ToArray(),
                description = "'article' - the main help pages. 'screen' - short help bound to a screen, e.g. why a status cannot be set. 'inline' - one-line tips on fields. 'any' (default) - all of them.",
            },
            limit = new
            {
                type = "integer",
                description = $"How many hits to return, 1 to {MaxLimit}. Default {DefaultLimit}.",
            },
            skip = new
            {
                type = "integer",
                description = "Number of hits to skip for paging; use metadata.nextSkip from a truncated result. Default 0.",
            },
        },
    };

    public override async Task<string> OnExecuteAsync(string arguments)
    {
        HelpSearchParameters parameters;
        try
        {
            // Null arguments are read as an empty object, and a JSON literal null deserializes to
            // null, so both end up as default parameters instead of an error.
            parameters = JsonConvert.DeserializeObject<HelpSearchParameters>(arguments ?? "{}") ?? new HelpSearchParameters();
        }
        catch (JsonException ex)
        {
            return Error(Format, "Invalid parameters: " + ex.Message);
        }

        // A blank or missing kind reads as "any"; other values are trimmed and matched without
        // case, so " Screen " is accepted.
        var kindKey = string.IsNullOrWhiteSpace(parameters.Kind) ? "any" : parameters.Kind!.Trim();
        if (!Kinds.TryGetValue(kindKey, out var kind))
        {
            return Error(Format, $"Unknown kind '{parameters.Kind}'. Pass one of: {string.Join(", ", Kinds.Keys)}.");
        }

        // Blank tags are dropped and the rest trimmed; a missing tags array stays null, which the
        // check below treats like an empty one.
        var tags = parameters.Tags?.Where(t => !string.IsNullOrWhiteSpace(t)).Select(t => t.Trim()).ToList();
        // At least one filter is required; the kind test is on whether 'kind' was sent at all, not
        // on whether it is blank, so a kind on its own lets a browse through.
        if (string.IsNullOrWhiteSpace(parameters.Query) &&
            string.IsNullOrWhiteSpace(parameters.Category) &&
            (tags == null || tags.Count == 0) &&
            parameters.Kind == null)
        {
            return Error(Format, "Pass 'query', or 'category' or 'tags' to browse.");
        }

        // Examples: no limit gives 5, 0 gives 1, 50 gives 10.
        var limit = Math.Clamp(parameters.Limit ?? DefaultLimit, 1, MaxLimit);
        var skip = Math.Max(0, parameters.Skip);
        var isEditor = IsEditor;
        var index = await GetIndexAsync(RunningVersion);
        // The search returns every ranked hit; paging happens here, and the full hit count goes
        // into the envelope as the total.
        var hits = index.Search(new HelpSearchRequest(parameters.Query, parameters.Category, tags, kind, isEditor));

        // A skip past the end yields an empty page while hits.Count stays non-zero, so no
        // empty-result note is added for it.
        var items = hits.Skip(skip)
            .Take(limit)
            .Select(h => new
            {
                slug = h.Section.Article.Slug,
                anchor = h.Section.Anchor,
                link = LinkOf(h.Section.Article.Kind, h.Section.Article.Slug, h.Section.Anchor),
                title = h.Section.Article.Title,
                heading = h.Section.Title,
                breadcrumb = h.Section.Breadcrumb,
                kind = WireKind(h.Section.Article.Kind),
                category = CategoryOf(h.Section.Article.Record.Category),
                tags = h.Section.Article.Record.Tags.Select(t => t.Slug).ToList(),
                snippet = h.Snippet,
                score = h.Score,
            })
            .ToList<object>();

        string? note = null;
        // The note depends on all hits, not on the page, and its wording depends on whether a
        // query was given or only filters.
        if (hits.Count == 0)
        {
            note = string.IsNullOrWhiteSpace(parameters.Query)
                ? "No help article matches these filters."
                : $"No help section matches '{parameters.Query}'. Say that Attain help has no article for this; do not invent steps.";
        }

        // The shared envelope arrives as a string, so it is parsed to add fields; without a
        // metadata object the result goes out with no version or facets.
        var envelope = Newtonsoft.Json.Linq.JObject.Parse(SerializeEnvelope(items, Format, hits.Count, skip, note));
        // Facets depend only on the role, not on this request's filters, so they always list all
        // the help the caller can see.
        var facets = index.Facets(isEditor);
        if (envelope["metadata"] is Newtonsoft.Json.Linq.JObject metadata)
        {
            metadata["runningVersion"] = RunningVersion;
            metadata["facets"] = Newtonsoft.Json.Linq.JObject.FromObject(new
            {
                categories = facets.Categories.Select(f => new { slug = f.Slug, title = f.Title, count = f.Count }),
                tags = facets.Tags.Select(f => new { slug = f.Slug, title = f.Title, count = f.Count }),
            });
        }

        return envelope.ToString(Newtonsoft.Json.Formatting.Indented);
    }
}

/// <summary>
/// Limit is nullable so that an absent value falls back to the default, while Skip falls back to 0
/// through int's default.
/// </summary>
public class HelpSearchParameters
{
    [JsonProperty("query")]
    public string? Query { get; set; }
    [JsonProperty("category")]
    public string? Category { get; set; }
    [JsonProperty("tags")]
    public List<string>? Tags { get; set; }
    [JsonProperty("kind")]
    public string? Kind { get; set; }
    [JsonProperty("limit")]
    public int? Limit { get; set; }
    [JsonProperty("skip")]
    public int Skip { get; set; }
}
