/*
 * Holds the searchable help data: an article wrapping its record with kind, optional redirect
 * target, aliases, breadcrumb and sections, plus records for requests, ranked hits with snippets,
 * and facet counts. Each section points back to its article, and Sections and Breadcrumb have
 * internal setters. So code in this assembly creates the article first, then builds sections
 * referencing it and assigns them.
 */
using System;
using System.Collections.Generic;
using Attain.Module.Help.Contract.Reading;

namespace Attain.Module.AI.Core.Help;

/// <summary>
/// A published help article paired with its search sections.
/// </summary>
public sealed class HelpIndexArticle
{
    /// <summary>
    /// Only code in this assembly can construct articles. Breadcrumb and sections are filled in
    /// after construction.
    /// </summary>
    internal HelpIndexArticle(HelpArticleRecord record, HelpKind kind,
        (string TargetSlug, string Fragment)? redirectTarget, IReadOnlyList<string> aliases)
    {
        this.Record = record;
        this.Kind = kind;
        this.RedirectTarget = redirectTarget;
        this.Aliases = aliases;
    }

    /// <summary>
    /// Starts as an empty array rather than null, so it can be enumerated before it is assigned.
    /// </summary>
    public IReadOnlyList<string> Breadcrumb { get; internal set; } = Array.Empty<string>();

    public HelpArticleRecord Record { get; }

    public string Slug => this.Record.Slug;

    /// <summary>
    /// A null, empty or whitespace-only record title such as "  " falls back to the slug.
    /// </summary>
    public string Title => string.IsNullOrWhiteSpace(this.Record.Title) ? this.Record.Slug : this.Record.Title;

    public HelpKind Kind { get; }

    /// <summary>
    /// The target of a redirect article, if any.
    /// </summary>
    public (string TargetSlug, string Fragment)? RedirectTarget { get; }

    public IReadOnlyList<string> Aliases { get; }

    /// <summary>
    /// The article's sections.
    /// </summary>
    public IReadOnlyList<HelpIndexSection> Sections { get; internal set; } = Array.Empty<HelpIndexSection>();
}

/// <summary>
/// One section (heading-scoped plain-text fragment) of a published help article.
/// </summary>
public sealed record HelpIndexSection(HelpIndexArticle Article, string Anchor, string Title, int Level,
    string Text, IReadOnlyList<string> Breadcrumb, IReadOnlyDictionary<string, double> Terms, int Length);

/// <summary>
/// A help search request.
/// </summary>
public sealed record HelpSearchRequest(string Query, string Category, IReadOnlyList<string> Tags,
    HelpKind? Kind, bool IsEditor);

/// <summary>
/// One ranked help search result.
/// </summary>
public sealed record HelpSearchHit(HelpIndexSection Section, double? Score, string Snippet);

/// <summary>
/// Facet counts for help search.
/// </summary>
public sealed record HelpFacets(IReadOnlyList<HelpFacet> Categories, IReadOnlyList<HelpFacet> Tags);

/// <summary>
/// One facet option with its document count.
/// </summary>
public sealed record HelpFacet(string Slug, string Title, int Count);
