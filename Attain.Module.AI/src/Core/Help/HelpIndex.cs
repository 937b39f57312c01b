/*
 * Turns one corpus snapshot into a searchable, navigable view of a tenant's help articles. Build
 * drops blank and duplicate slugs, resolves redirect chains, collects alias titles on their
 * destinations and classifies each article by category. It then sets breadcrumbs and splits every
 * non-redirect article into weighted sections. The constructor gathers those sections and
 * precomputes the per-term section counts and the average length that Search passes to
 * TextRanking.Bm25. Find, ChildrenOf, ParentOf, Facets and Search all read the same slug map and
 * apply IsVisible, so editorial articles stay hidden from non-editors everywhere.
 */
using Attain.Module.AI.Core.Search;
using Attain.Module.Help.Contract.Reading;

namespace Attain.Module.AI.Core.Help;

/// <summary>
/// One deterministic, in-memory index over a published corpus — the unit both MCP and the
/// in-app Help tray search. Every index is scoped to one tenant's corpus version.
/// <para>
/// Deliberately minimal: no embedding or remote search infra, no
/// persisted index, no agentic retrieval. Search is BM25F-lite over headed sections of
/// documentation-class articles (<see cref="HelpKind.Editorial"/> articles are hidden from
/// non-editors; inline help is a lower-weighted documentation candidate and its hits carry the
/// <see cref="HelpKind.Inline"/> marker). Scoring and snippets reuse
/// <see cref="TextRanking"/>, the shared primitive.
/// </para>
/// Construction is the snapshot → view transform: it resolves redirect chains,
/// derives each article's <see cref="HelpKind"/>, builds the category breadcrumb, and splits the
/// markdown into its headed sections — all a pure function of the already-read DTOs, so the
/// index understands ready and not-loaded snapshots alike and never touches the database.
/// </summary>
public sealed class HelpIndex
{
    /// <summary>
    /// The shared-index discount for <i>inline</i> (contextually targeted) help — "softer
    /// relevance to the user's present screen, but still shared". It
    /// scales an inline section's final score.
    /// </summary>
    public const double InlineWeight = 0.6;

    // Weighted logical fields.
    private const double ArticleTitleWeight = 3.0; // the article's own title
    private const double SectionTitleWeight = 2.0; // this heading section
    private const double AliasWeight = 2.0;        // the root's redirect aliases
    private const double TaxonomyWeight = 1.2;     // category + tag names
    /// <summary>
    /// The category description is deposited into every section of the article at this small
    /// weight, so a description word adds 0.3 per occurrence to each section's score input.
    /// </summary>
    private const double DescriptionWeight = 0.3;

    /// <summary>
    /// Search keeps only the highest-scoring sections of each article; for example, sections
    /// scoring 5, 4 and 1 in one article yield hits for 5 and 4 only.
    /// </summary>
    private const int MaxSectionsPerArticle = 2; // result diversity
    /// <summary>
    /// When a chain is longer than this, FollowRedirect gives up and uses the root's first hop.
    /// </summary>
    private const int MaxRedirectHops = 5;       // the editor-surface cap

    /// <summary>
    /// Holds every kept article, redirect aliases included, keyed case-insensitively; all lookups
    /// and facet counts start from here.
    /// </summary>
    private readonly Dictionary<string, HelpIndexArticle> _bySlug;
    private readonly List<HelpIndexSection> _sections;           // searchable only, in corpus order
    /// <summary>
    /// Counts sections containing a term, not total occurrences, because each section's Terms has
    /// unique keys.
    /// </summary>
    private readonly Dictionary<string, int> _documentFrequency; // section-level df, for BM25
    /// <summary>
    /// Never below 1, even for an empty corpus or sections with no terms.
    /// </summary>
    private readonly double _averageLength;

    private HelpIndex
        (string stamp, string resolvedFor, List<HelpIndexArticle> articles, IReadOnlyList<HelpCategoryRecord> categories)
    {
        Stamp       = stamp;
        ResolvedFor = resolvedFor;
        Categories  = categories;
        // Cannot hit a duplicate key, because Build already grouped records with the same
        // case-insensitive comparer.
        _bySlug     = articles.ToDictionary(a => a.Slug, StringComparer.OrdinalIgnoreCase);
        // Redirect aliases contribute no sections; their titles reach search only as alias terms
        // of the destination.
        _sections   = articles.Where(a => a.RedirectTarget is null)
                              .SelectMany(a => a.Sections)
                              .ToList();
        // Ordinal comparison matches the tokenizer's output, so each distinct term string gets its
        // own count.
        _documentFrequency = new Dictionary<string, int>(StringComparer.Ordinal);
        foreach (var section in _sections)
            foreach (var term in section.Terms.Keys)
                _documentFrequency[term] = _documentFrequency.GetValueOrDefault(term) + 1;

        _averageLength = _sections.Count == 0
            ? 1d
            : Math.Max(1d, _sections.Average(s => s.Length));
    }

    /// <summary>
    /// The corpus cache stamp this index was built from — the freshness token the service
    /// compares before handing the index out.
    /// </summary>
    public string Stamp { get; }

    /// <summary>The resolution key this index was built for (empty = the canonical corpus).</summary>
    public string ResolvedFor { get; }

    /// <summary>The tenant's category tree, for the index's "what do you want help with" step.</summary>
    public IReadOnlyList<HelpCategoryRecord> Categories { get; }

    /// <summary>Builds an index over one corpus snapshot (ready or not-loaded).</summary>
    public static HelpIndex Build(HelpCorpusSnapshot snapshot)
    {
        // Blank slugs are dropped, and slugs differing only in case ("Setup", "setup") collapse to
        // the first record in snapshot order.
        ArgumentNullException.ThrowIfNull(snapshot);

        var records = snapshot.Articles
                              .Where(a => !string.IsNullOrWhiteSpace(a.Slug))
                              .GroupBy(a => a.Slug, StringComparer.OrdinalIgnoreCase)
                              .Select(g => g.First()) // the corpus query already de-dupes by scope
                              .ToList();
        var bySlug = records.ToDictionary(r => r.Slug, StringComparer.OrdinalIgnoreCase);

        // Redirect resolution: follow each alias chain to its final destination; the destination
        // collects the alias titles.
        var aliasesOf    = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        // Maps an alias slug to its final destination slug and the fragment text carried along the
        // chain.
        var redirectOf   = new Dictionary<string, (string Final, string? Text)>(StringComparer.OrdinalIgnoreCase);
        foreach (var record in records)
        {
            // Non-redirect content returns null, so such records stay real pages with no alias
            // entry.
            if (FollowRedirect(record, bySlug) is not { } resolved)
                continue;
            redirectOf[record.Slug] = resolved;
            // The destination's alias list is created on first use; a record "Old setup"
            // redirecting to "setup" adds "Old setup" to setup's aliases, later weighted as alias
            // terms.
            if (!aliasesOf.TryGetValue(resolved.Final, out var aliases))
                aliasesOf[resolved.Final] = aliases = [];
            if (!string.IsNullOrWhiteSpace(record.Title))
                aliases.Add(record.Title);
        }

        var articles = new List<HelpIndexArticle>();
        foreach (var record in records)
        {
            // Every record, alias or page, gets a kind, so visibility checks work on aliases too.
            var kind = KindOf(record.Category);
            articles.Add(new HelpIndexArticle(
                record,
                kind,
                redirectOf.TryGetValue(record.Slug, out var redirect) ? redirect : null,
                aliasesOf.TryGetValue(record.Slug, out var aliases) ? aliases : []));
        }

        // A second map over the built articles is needed because breadcrumbs use their titles and
        // parent links.
        var articleBySlug = articles.ToDictionary(a => a.Slug, StringComparer.OrdinalIgnoreCase);
        foreach (var article in articles)
        {
            // Breadcrumbs must be set before BuildSections, which copies the article's breadcrumb
            // into every section trail.
            article.Breadcrumb = BreadcrumbOf(article, articleBySlug);
            if (article.RedirectTarget is null) // redirect aliases carry no body of their own
                article.Sections = BuildSections(article);
        }

        return new HelpIndex(snapshot.Stamp, snapshot.ResolvedFor, articles, snapshot.Categories);
    }

    /// <summary>
    /// Classifies an article for the surfaces. Only the three user-facing
    /// special categories have these semantics — inline-help and compact-inline-help carry
    /// contextual help, screen-help is screen entry help. Every other special category is
    /// editorial; articles outside a special category are documentation-class.
    /// </summary>
    public static HelpKind KindOf(HelpCategoryRecord? category)
    {
        // A null category or a non-special one yields an ordinary documentation article.
        if (category is not { Special: true })
            return HelpKind.Article;
        // Lookup is case-insensitive, so "Inline-Help" maps to Inline; any other special slug
        // becomes Editorial.
        return UserFacingSpecialCategories.TryGetValue(category.Slug, out var kind)
            ? kind
            : HelpKind.Editorial;
    }

    /// <summary>
    /// The render-time visibility policy: editorial articles are editor-only, everything else is
    /// visible to everyone.
    /// </summary>
    public static bool IsVisible(HelpKind kind, bool isEditor) =>
        kind != HelpKind.Editorial || isEditor;

    /// <summary>
    /// Resolves a getHelpArticle slug: follows a root redirect (resolution alias) to its
    /// destination, returning the alias it came through and the fragment the alias carried.
    /// Null when unknown, or when the target is hidden (or itself a redirect) — so targeted
    /// retrieval never resurrects what search would exclude.
    /// </summary>
    public (HelpIndexArticle Article, string? Via, string? Anchor)? Find(string? slug, bool isEditor)
    {
        // The slug is trimmed and matched case-insensitively.
        if (string.IsNullOrWhiteSpace(slug) || !_bySlug.TryGetValue(slug.Trim(), out var article))
            return null;

        string? through = null, anchor = null;
        // Only one hop is followed here; a target that is itself a redirect returns null rather
        // than continuing.
        if (article.RedirectTarget is { } redirect)
        {
            if (!_bySlug.TryGetValue(redirect.TargetSlug, out var destination) || destination.RedirectTarget is not null)
                return null; // a dangling or chained alias resolves to nothing
            // Via reports the alias slug as stored, not the caller's casing.
            through = article.Slug;
            anchor = redirect.Fragment;
            article = destination;
        }
        // Visibility is checked on the destination, so an alias pointing at an editorial article
        // returns null for non-editors.
        return IsVisible(article.Kind, isEditor) ? (article, through, anchor) : null;
    }

    /// <summary>The visible child articles of <paramref name="article"/>, curated order.</summary>
    public IReadOnlyList<HelpIndexArticle> ChildrenOf(HelpIndexArticle article, bool isEditor) =>
        _bySlug.Values
               .Where(a => a.RedirectTarget is null
                        && IsVisible(a.Kind, isEditor)
                        && string.Equals(a.Record.ParentSlug, article.Slug, StringComparison.OrdinalIgnoreCase))
               .OrderBy(a => a.Record.Order)
               .ThenBy(a => a.Title, StringComparer.OrdinalIgnoreCase)
               .ToList();

    /// <summary>The article's visible parent, or null when it is a root there.</summary>
    public HelpIndexArticle? ParentOf(HelpIndexArticle article, bool isEditor) =>
        article.Record.ParentSlug is { } parent
        && _bySlug.TryGetValue(parent, out var candidate)
        && candidate.RedirectTarget is null
        && IsVisible(candidate.Kind, isEditor)
            ? candidate
            : null;

    /// <summary>
    /// Searches the shared index. <paramref name="request"/>.IsEditor
    /// controls visibility filtering. With no query terms (pure facet browsing) the matching
    /// sections are returned top-per-article, curated order.
    /// </summary>
    public IReadOnlyList<HelpSearchHit> Search(HelpSearchRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);

        // Visibility and facet filters apply before scoring, so hidden or filtered sections never
        // reach BM25.
        var candidates = _sections.Where(s => Matches(s.Article, request)).ToList();
        // Repeated query words are counted once.
        var terms = Terms(request.Query).Distinct().ToList();

        // With no terms, the first section of each article in corpus order stands for it, ordered
        // by the declared order of HelpKind values, then curated order, then title, with a null
        // score.
        if (terms.Count == 0)
        {
            return candidates
                   .GroupBy(s => s.Article)
                   .Select(g => g.First())
                   .OrderBy(s => s.Article.Kind)       // the surface is user-facing first
                   .ThenBy(s => s.Article.Record.Order)
                   .ThenBy(s => s.Article.Title, StringComparer.OrdinalIgnoreCase)
                   .Select(s => new HelpSearchHit(s, Score: null, Snippet(s, terms)))
                   .ToList();
        }

        var scored = new List<(HelpIndexSection Section, double Score)>();
        foreach (var section in candidates)
        {
            // Document frequency and section count cover all searchable sections, not just
            // filtered candidates, so filters do not change scores.
            var score = TextRanking.Bm25(
                section.Terms,
                section.Length,
                terms,
                term => _documentFrequency.GetValueOrDefault(term),
                _sections.Count,
                _averageLength);
            // Sections with no positive score are dropped, so only sections that actually score
            // appear as hits.
            if (score <= 0)
                continue;
            // For example, an inline section scoring 5.0 ends at 3.0.
            if (section.Article.Kind == HelpKind.Inline)
                score *= InlineWeight; // shared index with softer relevance
            scored.Add((section, score));
        }

        // The first sort decides which sections survive Take per article; the second sort then
        // interleaves survivors across articles, since grouping keeps an article's sections
        // together.
        return scored
               .OrderByDescending(s => s.Score)
               .ThenBy(s => s.Section.Article.Title, StringComparer.OrdinalIgnoreCase)
               .GroupBy(s => s.Section.Article)
               .SelectMany(g => g.Take(MaxSectionsPerArticle))
               .OrderByDescending(s => s.Score)
               .ThenBy(s => s.Section.Article.Title, StringComparer.OrdinalIgnoreCase)
               .Select(s => new HelpSearchHit(s.Section, Math.Round(s.Score, 2), Snippet(s.Section, terms)))
               .ToList();
    }

    /// <summary>
    /// Category and tag facets over the index's matching-visibility articles, for drill-down.
    /// </summary>
    public HelpFacets Facets(bool isEditor)
    {
        // Facet counts cover only visible non-redirect articles, matching what Search can return.
        var visible = _bySlug.Values
                             .Where(a => a.RedirectTarget is null && IsVisible(a.Kind, isEditor))
                             .ToList();
        // Categories are grouped by slug, take the title from the first article's record, and are
        // ordered alphabetically.
        var categories = visible.Where(a => a.Record.Category is not null)
                                .GroupBy(a => a.Record.Category!.Slug, StringComparer.OrdinalIgnoreCase)
                                .Select(g => new HelpFacet(
                                    g.Key,
                                    g.First().Record.Category!.Title,
                                    g.Count()))
                                .OrderBy(f => f.Title, StringComparer.OrdinalIgnoreCase)
                                .ToList();
        // Tag counts are distinct articles, so an article listing the same tag slug twice counts
        // once; tags order by count, then title.
        var tags = visible.SelectMany(a => a.Record.Tags.Select(t => (Article: a, Tag: t)))
                          .GroupBy(x => x.Tag.Slug, StringComparer.OrdinalIgnoreCase)
                          .Select(g => new HelpFacet(
                              g.Key,
                              g.First().Tag.Title,
                              g.Select(x => x.Article).Distinct().Count()))
                          .OrderByDescending(f => f.Count)
                          .ThenBy(f => f.Title, StringComparer.OrdinalIgnoreCase)
                          .ToList();
        return new HelpFacets(categories, tags);
    }

    /// <summary>
    /// The single tokenizer build and search share — the shared <see cref="TextRanking"/>
    /// primitive.
    /// </summary>
    public static IEnumerable<string> Terms(string? text) => TextRanking.Terms(text);

    /// <summary>
    /// All filters must pass; within the tag filter any one matching slug is enough.
    /// </summary>
    private static bool Matches(HelpIndexArticle article, HelpSearchRequest request)
    {
        if (!IsVisible(article.Kind, request.IsEditor))
            return false;
        if (request.Kind is { } kind && article.Kind != kind)
            return false;
        // An article without a category fails whenever a category filter is given.
        if (!string.IsNullOrWhiteSpace(request.Category) &&
            !string.Equals(article.Record.Category?.Slug, request.Category.Trim(), StringComparison.OrdinalIgnoreCase))
            return false;
        return request.Tags is not { Count: > 0 } tags ||
               article.Record.Tags.Any(t => tags.Contains(t.Slug, StringComparer.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Follows a root's redirect chain (capped), cycle-guarded, fragment-bubbling. A cycle, a
    /// dangling destination or the hop cap falls back to the root's own first hop.
    /// </summary>
    private static (string Final, string? Text)? FollowRedirect
        (HelpArticleRecord record, IReadOnlyDictionary<string, HelpArticleRecord> bySlug)
    {
        // Content that is not a redirect yields null, marking the record as a real page.
        var first = HelpMarkdown.ParseRedirect(record.Content);
        if (first is not (var target, var text))
            return null;

        // The root is seeded into seen, so a redirect to itself stops at once and falls back to
        // the first hop.
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { record.Slug };
        // For A to B to C where C is a page: hop 0 finds B redirects on, so target becomes C; hop
        // 1 finds C is not a redirect and returns (C, text).
        for (var hop = 0; hop < MaxRedirectHops; hop++)
        {
            // A repeated slug or a missing record ends the walk, which then returns the first hop.
            if (!seen.Add(target) || !bySlug.TryGetValue(target, out var next))
                break;
            if (HelpMarkdown.ParseRedirect(next.Content) is not (var deeper, var nextText))
                return (target, text); // the destination is a real page
            target = deeper;
            text = nextText ?? text; // innermost fragment wins on chains (bubbling)
        }

        // The fallback can name a slug that does not exist; Find then returns null for it.
        return first;
    }

    /// <summary>
    /// The navigation breadcrumb: the category's display title, then the curated root-to-parent
    /// article titles.
    /// </summary>
    private static IReadOnlyList<string> BreadcrumbOf
        (HelpIndexArticle article, IReadOnlyDictionary<string, HelpIndexArticle> bySlug)
    {
        // For an article C with parent B, B's parent A, in category "Billing", the trail becomes
        // ["Billing", "A", "B"].
        var trail = new List<string>();
        var parent = article.Record.ParentSlug;
        // The seen set stops parent cycles, and a missing parent ends the walk; hidden or redirect
        // parents still contribute their titles.
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { article.Slug };
        while (parent is not null && seen.Add(parent) && bySlug.TryGetValue(parent, out var next))
        {
            // Inserting at the front turns the upward walk into root-first order.
            trail.Insert(0, next.Title);
            parent = next.Record.ParentSlug;
        }

        if (article.Record.Category is { } category &&
            !string.IsNullOrWhiteSpace(category.Title))
            trail.Insert(0, category.Title);

        return trail;
    }

    private static List<HelpIndexSection> BuildSections(HelpIndexArticle article)
    {
        // Parts arrive in document order; level 0 marks text under no heading.
        var parts = HelpMarkdown.Split(article.Record.Content);
        var sections = new List<HelpIndexSection>();

        // Context carried into each searchable section beyond its own text, weighted as the
        // field it is.
        var trailAnchors = new List<(int Level, string Title)>(); // the heading ancestor stack
        // Article-wide fields are tokenized once and deposited into every section, so an
        // article-title word counts in each of its sections.
        var titleTerms = Terms(article.Title).ToList();
        var aliasTerms = article.Aliases.SelectMany(Terms).ToList();
        var taxonomyTerms = Terms(article.Record.Category?.Title)
                            .Concat(article.Record.Tags.SelectMany(t => Terms(t.Title)))
                            .ToList();
        var descriptionTerms = Terms(article.Record.Category?.Description).ToList();

        foreach (var part in parts)
        {
            // A level 0 part leaves the stack alone; with [(2, "Setup"), (3, "Keys")], a new
            // level-2 heading removes both.
            if (part.Level > 0) // pop heading ancestors this one doesn't descend from
                trailAnchors.RemoveAll(a => a.Level >= part.Level);

            // Built before the current heading is pushed, so a section's trail lists only its
            // ancestors.
            var trail = article.Breadcrumb
                               .Append(article.Title)
                               .Concat(trailAnchors.Select(a => a.Title))
                               .ToList();
            var terms = new Dictionary<string, double>(StringComparer.Ordinal);
            var body = Terms(part.Text).ToList();
            var headingTerms = Terms(part.Title).ToList();
            Accumulate(body, 1.0);
            Accumulate(titleTerms, ArticleTitleWeight);
            Accumulate(headingTerms, SectionTitleWeight);
            Accumulate(aliasTerms, AliasWeight);
            Accumulate(taxonomyTerms, TaxonomyWeight);
            Accumulate(descriptionTerms, DescriptionWeight);

            // Length counts body, heading and title words only; aliases, taxonomy and description
            // add weight without lengthening the section.
            sections.Add(new HelpIndexSection(
                article,
                part.Anchor,
                part.Title,
                part.Level,
                part.Text,
                trail, // breadcrumb + article title + ancestor headings
                terms,
                body.Count + headingTerms.Count + titleTerms.Count));

            // A level-1 heading equal to the article title is not pushed, so descendants don't see
            // the title twice; untitled parts are never pushed.
            if (part is { Level: > 0, Title: { } } && !(part.Level == 1 && string.Equals(part.Title, article.Title, StringComparison.OrdinalIgnoreCase)))
                trailAnchors.Add((part.Level, part.Title)); // descendants get this as trail context

            // BM25F-lite single pass: every logical field deposits its weight into one dictionary.
            void Accumulate(IEnumerable<string> words, double weight)
            {
                // Weights add up; a word twice in the body and once in the article title totals 1
                // + 1 + 3 = 5.
                foreach (var word in words)
                    terms[word] = terms.GetValueOrDefault(word) + weight;
            }
        }

        // A bodiless (placeholder) article still gets one searchable section: its title.
        if (sections.Count == 0)
            sections.Add(new HelpIndexSection(
                article,
                null,
                null,
                0,
                string.Empty,
                [.. article.Breadcrumb, article.Title],
                Terms(article.Title)
                    .GroupBy(t => t)
                    .ToDictionary(g => g.Key, g => g.Count() * ArticleTitleWeight),
                titleTerms.Count));

        return sections;
    }

    /// <summary>
    /// In facet browsing the term list is empty.
    /// </summary>
    private static string? Snippet(HelpIndexSection section, IReadOnlyList<string> terms) =>
        TextRanking.Snippet(section.Text, terms);

    /// <summary>The special categories with user-facing semantics.</summary>
    public static readonly IReadOnlyDictionary<string, HelpKind> UserFacingSpecialCategories =
        new Dictionary<string, HelpKind>(StringComparer.OrdinalIgnoreCase)
        {
            ["screen-help"] = HelpKind.Screen,
            ["inline-help"] = HelpKind.Inline,
            ["compact-inline-help"] = HelpKind.Inline,
        };
}
