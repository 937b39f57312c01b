/*
 * Runs a keyword search across achievements, individuals, organizations and notes, either as
 * per-category totals (GetCount) or as one merged result list (Find). The achievement and note
 * queries use the statuses whose SubjectTitle is "Achievement", and the individual queries use
 * "Individual". Achievements match on title and deliverable, and notes match on note text.
 * Organizations are queried directly from Db, and every word must appear in the title. Each finder
 * maps its rows into the shared result model and builds preview text with CreatePreview.
 */
using Attain.Contract.Dtos;
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Utility;
using Attain.Storage;
using Attain.Storage.Entities;
using Microsoft.Extensions.DependencyInjection;
using System.Globalization;

namespace Attain.Core.Utility;

[ServiceExport(typeof(ISearchUtilityService), typeof(IUtilityService))]
public class SearchUtilityService : UtilityService, ISearchUtilityService, IUtilityService
{
    public SearchUtilityService(CoreDependencies coreDependencies) : base(coreDependencies) { }

    [LogBefore("Get search engine count")]
    public SearchEngineCountModel GetCount(string keywords)
    {
        // Range points and cached statuses are loaded once and shared by all three filtered counts
        // below.
        var rangePoints = Utility.Filters.GetRangePoints(true);
        var statuses = Utility.Filters.GetCachedStatuses().ToList();
        var achStatuses = statuses.Where(x => x.SubjectTitle == "Achievement").ToList();
        var indStatuses = statuses.Where(x => x.SubjectTitle == "Individual").ToList();

        // The date bounds span the full DateTime range, and the keyword options are limited to
        // Title and Deliverable. This is the same filter FindAchievements builds, so this count
        // covers the same matches as the "ach" tab, though that tab lists at most 100 of them.
        var ach = Utility.Security.AchListCount(new FilterModel
        {
            Statuses = achStatuses,
            RangePoints = rangePoints,
            StartDate = DateTime.MinValue,
            EndDate = DateTime.MaxValue,
            KeywordSearch = keywords,
            KeywordSearchOptions = new List<IdTitleModel>
            {
                new() { Id = (int)Attain.Contract.Enums.KeywordSearchOption.Title },
                new() { Id = (int)Attain.Contract.Enums.KeywordSearchOption.Deliverable }
            }
        });

        // The individual filter has no date bounds or keyword options, matching the filter in
        // FindIndividuals.
        var ind = Utility.Security.IndListCount(new FilterModel
        {
            Statuses = indStatuses,
            RangePoints = rangePoints,
            KeywordSearch = keywords
        });

        // Notes are counted against the achievement statuses with only the Note keyword option,
        // mirroring FindNotes.
        var not = Utility.Security.AchNotesCount(new FilterModel
        {
            Statuses = achStatuses,
            RangePoints = rangePoints,
            StartDate = DateTime.MinValue,
            EndDate = DateTime.MaxValue,
            KeywordSearch = keywords,
            KeywordSearchOptions = new List<IdTitleModel>
            {
                new() { Id = (int)Attain.Contract.Enums.KeywordSearchOption.Note }
            }
        });

        var org = GetOrganizationCount(keywords);

        return new SearchEngineCountModel
        {
            Ach = ach,
            Ind = ind,
            Not = not,
            Org = org
        };
    }

    /// <summary>
    /// Each word adds its own Where clause, so a title must contain every word (AND), compared
    /// case-insensitively through ToLower on both sides. For example, "Sales North" keeps only
    /// titles containing both "sales" and "north". Blank or whitespace-only keywords apply no
    /// filter and count every organization.
    /// </summary>
    private int GetOrganizationCount(string keywords)
    {
        var query = Db.Set<COROrg>().AsQueryable();
        if (!string.IsNullOrWhiteSpace(keywords))
        {
            // The split is on the space character only, so a tab or newline stays inside a word.
            var words = keywords.ToLower().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var word in words)
                query = query.Where(o => o.Title != null && o.Title.ToLower().Contains(word));
        }
        return query.Count();
    }

    [LogBefore("Find search results")]
    public SearchEngineResultsModel Find(string keywords, string tab, int skip)
    {
        // A null or empty tab defaults to "all", and SearchTab is set even when the method returns
        // early.
        var result = new SearchEngineResultsModel
        {
            Keywords = keywords,
            SearchTab = string.IsNullOrEmpty(tab) ? "all" : tab,
            Items = new List<SearchEngineResultModel>()
        };

        // Null or empty keywords return an empty Items list without querying anything.
        // Whitespace-only keywords still go on to the searches.
        if (string.IsNullOrEmpty(keywords))
            return result;

        // The tab is reassigned to the defaulted value so that the checks below treat a missing
        // tab as "all". A tab that matches none of the four names yields an empty list.
        tab = result.SearchTab;

        var rangePoints = Utility.Filters.GetRangePoints(true).ToList();
        var statuses = Utility.Filters.GetCachedStatuses().ToList();
        var allItems = new List<SearchEngineResultModel>();

        if (tab == "all" || tab == "ach")
            allItems.AddRange(FindAchievements(keywords, statuses, rangePoints));

        if (tab == "all" || tab == "ind")
            allItems.AddRange(FindIndividuals(keywords, statuses, rangePoints));

        if (tab == "all" || tab == "org")
            allItems.AddRange(FindOrganizations(keywords));

        if (tab == "all" || tab == "not")
            allItems.AddRange(FindNotes(keywords, statuses, rangePoints));

        // Sorting and skip apply to the merged list, with no Take, so "all" can return up to 400
        // items. Each finder already stops at 100 rows, so skip only pages inside that set. For
        // example, skip 20 on "ach" with 100 matches returns 80.
        result.Items = allItems.OrderByDescending(x => x.ModifiedAt).Skip(skip).ToList();
        return result;
    }

    private List<SearchEngineResultModel> FindAchievements(string keywords, List<StaItemModel> statuses, List<FilterRangePointModel> rangePoints)
    {
        var achStatuses = statuses.Where(x => x.SubjectTitle == "Achievement").ToList();
        var filter = new FilterModel
        {
            Statuses = achStatuses,
            RangePoints = rangePoints,
            StartDate = DateTime.MinValue,
            EndDate = DateTime.MaxValue,
            KeywordSearch = keywords,
            KeywordSearchOptions = new List<IdTitleModel>
            {
                new() { Id = (int)Attain.Contract.Enums.KeywordSearchOption.Title },
                new() { Id = (int)Attain.Contract.Enums.KeywordSearchOption.Deliverable }
            }
        };

        // The total-count out value is discarded, because only the returned rows are mapped.
        var items = Utility.Security.AchListQuery(out _, filter, 0, 100, false, true).ToList();
        // The en-US culture gives EndDate English month abbreviations whatever the server culture
        // is.
        var ci = CultureInfo.CreateSpecificCulture("en-US");

        return items.Select(ach => new SearchEngineResultModel
        {
            Id = ach.Id,
            Title = ach.Title,
            Preview = CreatePreview(ach.Title, ach.Description),
            Type = "ach",
            TypeLabel = "Achievement",
            Status = ach.StatusTitle,
            OwnersLabel = "Owner",
            Owners = ach.OwnerTitle ?? string.Empty,
            EndDate = ach.EndDate?.ToString("MMM dd, yyyy", ci),
            ModifiedAt = ach.ModifiedAt
        }).ToList();
    }

    private List<SearchEngineResultModel> FindIndividuals(string keywords, List<StaItemModel> statuses, List<FilterRangePointModel> rangePoints)
    {
        var indStatuses = statuses.Where(x => x.SubjectTitle == "Individual").ToList();
        var filter = new FilterModel
        {
            Statuses = indStatuses,
            RangePoints = rangePoints,
            KeywordSearch = keywords
        };

        var items = Utility.Security.IndListQuery(out _, filter, 0, 100, true).ToList();
        var ci = CultureInfo.CreateSpecificCulture("en-US");

        return items.Select(ind => new SearchEngineResultModel
        {
            Id = ind.Id,
            Title = ind.Title,
            Preview = CreatePreview(ind.Title ?? string.Empty, !string.IsNullOrEmpty(ind.ManagerTitle) ? $"reports to {ind.ManagerTitle}" : string.Empty),
            Type = "ind",
            TypeLabel = "Individual",
            Status = ind.StatusTitle,
            OwnersLabel = "Manager",
            Owners = ind.ManagerTitle ?? string.Empty,
            EndDate = null,
            ModifiedAt = ind.ModifiedAt
        }).ToList();
    }

    private List<SearchEngineResultModel> FindOrganizations(string keywords)
    {
        var query = Db.Set<COROrg>().AsQueryable();
        if (!string.IsNullOrWhiteSpace(keywords))
        {
            var words = keywords.ToLower().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var word in words)
                query = query.Where(o => o.Title != null && o.Title.ToLower().Contains(word));
        }

        // This uses the same all-words title filter as GetOrganizationCount, then returns the
        // newest 100 by ModifiedAt.
        var orgs = query.OrderByDescending(o => o.ModifiedAt).Skip(0).Take(100).ToList();
        var ci = CultureInfo.CreateSpecificCulture("en-US");

        return orgs.Select(org => new SearchEngineResultModel
        {
            Id = org.Id,
            Title = org.Title,
            Preview = CreatePreview(org.Title, string.Empty),
            Type = "org",
            TypeLabel = "Organization",
            Status = org.Status?.Title,
            OwnersLabel = null,
            Owners = string.Empty,
            EndDate = null,
            ModifiedAt = org.ModifiedAt
        }).ToList();
    }

    private List<SearchEngineResultModel> FindNotes(string keywords, List<StaItemModel> statuses, List<FilterRangePointModel> rangePoints)
    {
        var achStatuses = statuses.Where(x => x.SubjectTitle == "Achievement").ToList();
        var filter = new FilterModel
        {
            Statuses = achStatuses,
            RangePoints = rangePoints,
            StartDate = DateTime.MinValue,
            EndDate = DateTime.MaxValue,
            KeywordSearch = keywords,
            KeywordSearchOptions = new List<IdTitleModel>
            {
                new() { Id = (int)Attain.Contract.Enums.KeywordSearchOption.Note }
            }
        };

        var items = Utility.Security.AchNotesQuery(out _, filter, 0, 100).ToList();

        // Author names are looked up once per distinct (ModifiedBy, ProxyId) pair, so an author
        // with many notes costs one lookup. The dictionary is built from these same items, so the
        // indexer below always finds its key.
        var authors = items.Select(n => (n.ModifiedBy, n.ProxyId)).Distinct()
            .ToDictionary(k => k, k => E2M.GetNoteAuthorName(Db, k.ModifiedBy, k.ProxyId));

        var ci = CultureInfo.CreateSpecificCulture("en-US");

        return items.Select(note => new SearchEngineResultModel
        {
            Id = note.Id,
            Title = note.Description ?? "Note",
            Preview = CreatePreview(note.Description, string.Empty),
            Type = "not",
            TypeLabel = note.TypeTitle ?? "Note",
            Status = null,
            OwnersLabel = "Author",
            Owners = authors[(note.ModifiedBy, note.ProxyId)],
            EndDate = null,
            ModifiedAt = note.ModifiedAt
        }).ToList();
    }

    /// <summary>
    /// The description is preferred unless it is null or empty, and then the title is used. Content
    /// over 300 characters is cut to its first 300 and gets "..." appended, so a 450-character
    /// description becomes 303 characters. When both are null, the null-conditional comparison is
    /// false and the method returns an empty string.
    /// </summary>
    private string CreatePreview(string? title, string? description)
    {
        var content = string.IsNullOrEmpty(description) ? title : description;
        return content?.Length > 300 ? content[..300] + "..." : (content ?? string.Empty);
    }
}
