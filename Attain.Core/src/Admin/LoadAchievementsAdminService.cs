/*
 * Turns an uploaded CSV with up to five title levels into checked import rows, then into stored
 * achievements. LoadFromCsvAsync parses each record with ParseCsvLine and merges title-less
 * continuation rows into the item above. It attaches owners, statuses, indicators and notes, and
 * records every problem in the item's Issues list. ResolveSupports and FlagDependencyIssues then
 * add problems that span rows. SaveFromCsvAsync takes that same result, creates only items with an
 * empty Issues list, links them, rebuilds inherited access and relates source documents. Row
 * indexes are the shared key between phases, and every phase reports progress in ticks sized by
 * StepFor.
 */
namespace Attain.Core.Admin;

using Attain.Contract;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Configuration;
using Attain.Contract.Models;
using Attain.Core.Contract.Extensions;
using Attain.Module.Sources.Contract.Services;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Db, Utility and Log are not declared in this class and are used by every phase. The constructor
/// adds only the source-linking service, which RelateSourcesAsync uses.
/// </summary>
[ServiceFilter()]
[ServiceExport(typeof(ILoadAchievementsAdminService), typeof(IAdminService), DependencyScope.Scoped)]
public class LoadAchievementsAdminService : AdminService, ILoadAchievementsAdminService
{
    // Each upload phase (parsing/validating/saving/linking) reports a tick
    // every `step` items, aiming for ~20 ticks so the bar animates evenly
    // regardless of file size. The final tick (current == total) is always
    // reported, guaranteeing a "100% / done" event.
    private const int TargetTicksPerPhase = 20;
    private readonly IAchArtifactLinkService _achArtifactLinkService;

    /// <summary>
    /// Example: 45 items give a step of 2, so ticks fire at 2, 4 … 44 and at 45. Fewer than 20
    /// items give 0, which Math.Max lifts to 1 so the modulo checks never divide by zero.
    /// </summary>
    private static int StepFor(int total) => Math.Max(1, total / TargetTicksPerPhase);

    public LoadAchievementsAdminService(
        CoreDependencies coreDependencies,
        IAchArtifactLinkService achArtifactLinkService)
        : base(coreDependencies)
    {
        _achArtifactLinkService = achArtifactLinkService;
    }

    // Split one CSV record into fields. Handles RFC 4180 quoting: a field
    // wrapped in double quotes may contain commas, and a doubled quote ("")
    // inside a quoted field is a literal quote.
    public static List<string> ParseCsvLine(string line)
    {
        var fields = new List<string>();
        var sb = new StringBuilder();
        var inQuotes = false;

        // Quote characters are never copied into a field, and an unescaped quote toggles quoted
        // mode wherever it appears. So a,"b,c","d""e" yields a, then b,c, then d"e.
        for (var i = 0; i < line.Length; i++)
        {
            var c = line[i];

            if (c == '"')
            {
                // A doubled quote counts as an escape only inside quotes. Skipping the index
                // consumes the second quote so it doesn't toggle the mode back.
                if (inQuotes && i + 1 < line.Length && line[i + 1] == '"')
                {
                    sb.Append('"'); // escaped quote
                    i++;
                }
                else
                {
                    inQuotes = !inQuotes;
                }
            }
            else if (c == ',' && !inQuotes)
            {
                fields.Add(sb.ToString());
                sb.Clear();
            }
            else
            {
                sb.Append(c);
            }
        }

        // The last field is added after the loop, so an empty line yields one empty field and a
        // trailing comma yields a final empty field. The result therefore never has zero entries.
        fields.Add(sb.ToString());
        return fields;
    }

    /// <summary>
    /// Parses and validates only; nothing is written here. Rows are judged later by whether their
    /// Issues list is empty, and SaveFromCsvAsync is the step that acts on this result.
    /// </summary>
    [LogBefore("load achievements from csv with uri: {uri}")]
    public async Task<EtlAchResultModel> LoadFromCsvAsync(byte[] data, string uri, IProgressHandler progress = null)
    {
        var fileData = Encoding.UTF8.GetString(data);

        // An empty byte array decodes to an empty string and stops here.
        if (fileData == null || fileData.Length == 0)
        {
            Log.Warning("Error when loading achievements from csv: file is empty.");
            return new EtlAchResultModel { Success = false, ErrorMessage = "The file is empty." };
        }

        // Strip UTF-8 BOM from the first line if present (Excel-saved CSVs)
        var csvLines = fileData.TrimStart('\uFEFF').Split(["\r\n", "\n", "\r"], StringSplitOptions.RemoveEmptyEntries);

        // The split drops blank lines, so a header alone, or a header followed only by blank
        // lines, counts as empty. Because blank lines vanish, RowIndex values below count
        // non-blank lines, not physical file lines.
        if (csvLines.Length == 0 || csvLines.Length == 1)
        {
            Log.Warning("Error when loading achievements from csv: file is empty.");
            return new EtlAchResultModel { Success = false, ErrorMessage = "The file is empty." };
        }

        // Headers match case-insensitively with spaces removed, so "End Date" maps to enddate. The
        // header is split on plain commas, not with ParseCsvLine, and any absent column gets index
        // -1.
        var headers = csvLines[0].ToLower().Trim().Split(',').Select(h => h.Replace(" ", "").Trim()).ToList();

        // L1–L5, Description (or Deliverable), EndDate, and either Owner or FirstName/LastName are
        // indexed directly below. If one of them is absent, every row throws on values[-1] and
        // lands in the catch. The other columns are optional.
        var eahi = new EtlAchHeaderIndexModel
        {
            L1 = headers.IndexOf("l1"),
            L2 = headers.IndexOf("l2"),
            L3 = headers.IndexOf("l3"),
            L4 = headers.IndexOf("l4"),
            L5 = headers.IndexOf("l5"),
            Description = (headers.IndexOf("description") > -1 ? headers.IndexOf("description") : headers.IndexOf("deliverable")),
            EndDate = headers.IndexOf("enddate"),
            LastName = headers.IndexOf("lastname"),
            FirstName = headers.IndexOf("firstname"),
            AchId = headers.IndexOf("id"),
            Indicator = headers.IndexOf("indicator"),
            IndicatorDate = headers.IndexOf("indicatordate"),
            Owner = headers.IndexOf("owner"),
            Notes = headers.IndexOf("notes"),
            Order = headers.IndexOf("order"),
            Status = headers.IndexOf("status"),
            Supports = headers.IndexOf("supports"),
        };

        // Holds the last row with exactly one title. It is used only so that later title-less rows
        // can be flagged.
        EtlAchLineModel prevAchLine = null;
        var etlAchLines = new List<EtlAchLineModel>();
        var totalRecords = csvLines.Count();
        var parseTotal = totalRecords - 1;
        // parseTotal excludes the header row.
        var parseStep = StepFor(parseTotal);

        // Each phase sends a phase event, then a zero-progress event, so the bar resets before any
        // ticks.
        if (progress != null)
        {
            await progress.ReportProgressAsync("phase", "parsing");
            await progress.ReportProgressAsync("progress", "parsing", new { current = 0, total = parseTotal });
        }

        // Starts at 1 to skip the header. The last i equals parseTotal, which forces the final
        // progress tick.
        for (var i = 1; i < totalRecords; i++)
        {
            if (progress != null && (i % parseStep == 0 || i == parseTotal))
            {
                await progress.ReportProgressAsync("progress", "parsing", new { current = i, total = parseTotal });
            }

            var values = ParseCsvLine(csvLines[i]).ToArray();

            try
            {
                // Rows whose cells are all blank are skipped without an entry; the progress tick
                // above has already counted them.
                if (values.Length == 0 || values.All(x => string.IsNullOrWhiteSpace(x)))
                    continue;

                var line = new EtlAchLineModel
                {
                    RowIndex = i,
                    L1 = values[eahi.L1],
                    L2 = values[eahi.L2],
                    L3 = values[eahi.L3],
                    L4 = values[eahi.L4],
                    L5 = values[eahi.L5],
                    Description = values[eahi.Description],
                    LastName = (eahi.Owner > -1 ? values[eahi.Owner].Split(' ').LastOrDefault() : values[eahi.LastName]),
                    FirstName = (eahi.Owner > -1 ? values[eahi.Owner].Split(' ').FirstOrDefault() : values[eahi.FirstName]),
                    EndDate = values[eahi.EndDate],
                    AchId = (eahi.AchId != -1 && !string.IsNullOrWhiteSpace(values[eahi.AchId]) ? int.Parse(values[eahi.AchId]) : default(int?)),
                    Indicator = (eahi.Indicator == -1 ? null : values[eahi.Indicator]),
                    IndicatorDate = (eahi.IndicatorDate == -1 ? null : values[eahi.IndicatorDate]),
                    Notes = (eahi.Notes == -1 ? null : values[eahi.Notes]),
                    Order = OptionalField(values, eahi.Order),
                    Status = OptionalField(values, eahi.Status),
                    Supports = OptionalField(values, eahi.Supports)
                };

                var titleCount =
                    (!string.IsNullOrWhiteSpace(line.L1) ? 1 : 0) +
                    (!string.IsNullOrWhiteSpace(line.L2) ? 1 : 0) +
                    (!string.IsNullOrWhiteSpace(line.L3) ? 1 : 0) +
                    (!string.IsNullOrWhiteSpace(line.L4) ? 1 : 0) +
                    (!string.IsNullOrWhiteSpace(line.L5) ? 1 : 0);

                // A title-less row is flagged only when it has no indicator and a titled row came
                // before it. The issue reaches an item only if the row becomes its own item in the
                // validation pass, because continuation rows don't carry it.
                if (titleCount == 0 && string.IsNullOrWhiteSpace(line.Indicator) && prevAchLine != null)
                {
                    line.Issue = "No title defined.";
                }

                // A row with titles at two levels is still kept, so the issue can be shown against
                // it.
                if (titleCount > 1)
                {
                    line.Issue = "More titles defined in one line.";
                }

                etlAchLines.Add(line);

                if (titleCount == 1)
                {
                    prevAchLine = line;
                }
            }
            catch
            {
                // Any exception in the row (absent required column, short row, bad ID) keeps it as
                // an issue-only line with no titles. It then surfaces in validation instead of
                // stopping the upload.
                etlAchLines.Add(new EtlAchLineModel { RowIndex = i, Issue = "Data or format issue" });
            }
        }

        // The last item created below; continuation rows merge into it.
        EtlAchItemModel prevAchItem = null;
        var etlAchItems = new List<EtlAchItemModel>();

        // Supports cells are resolved in a second pass (after every row is parsed):
        // their ORDER targets may only be declared on later rows.
        var supportsByRowIndex = new Dictionary<int, string>();

        // Statuses are resolved against the global list of open statuses.
        var achStatuses = eahi.Status > -1
            ? Db.Set<REFStatus>().AsNoTracking().Where(s => s.SubjectId == 3 && s.Open).ToList()
            : new List<REFStatus>();

        var validateTotal = etlAchLines.Count;
        var validateStep = StepFor(validateTotal);

        if (progress != null)
        {
            await progress.ReportProgressAsync("phase", "validating");
            await progress.ReportProgressAsync("progress", "validating", new { current = 0, total = validateTotal });
        }

        var processed = 0;

        foreach (var line in etlAchLines)
        {
            // processed is incremented inside the condition, after the null check, so it only
            // counts when a handler is present. Nothing but progress reads it.
            if (progress != null && (++processed % validateStep == 0 || processed == validateTotal))
            {
                await progress.ReportProgressAsync("progress", "validating", new { current = processed, total = validateTotal });
            }

            // Level is the first non-blank column from L1 to L5. A title in L3 gives level 3; a
            // row with no title gives 0.
            var level = (!string.IsNullOrWhiteSpace(line.L1) ? 1 : !string.IsNullOrWhiteSpace(line.L2) ? 2 : !string.IsNullOrWhiteSpace(line.L3) ? 3 : !string.IsNullOrWhiteSpace(line.L4) ? 4 : !string.IsNullOrWhiteSpace(line.L5) ? 5 : 0);
            var title = (level == 1 ? line.L1 : level == 2 ? line.L2 : level == 3 ? line.L3 : level == 4 ? line.L4 : level == 5 ? line.L5 : "");

            // One query per row. The first case-insensitive exact match on both names wins if
            // several people share them.
            var owner = Db.Set<CORInd>().FirstOrDefault(x => x.FirstName.ToLower() == (line.FirstName ?? "").ToLower() && x.LastName.ToLower() == (line.LastName ?? "").ToLower());

            DateTime itemDate = DateTime.Now;
            _ = DateTime.TryParse(line.EndDate, out itemDate);


            // Confirms that the given ID exists. achId stays null when it doesn't, which is
            // flagged further down.
            var achId = line.AchId != null ? Db.Set<CORAch>().Select(x => (int?)x.Id).FirstOrDefault(x => x == line.AchId) : default(int?);

            // A row after an item, with no title and no parseable end date, is a continuation of
            // that item if it has an indicator, an indicator date, notes or a person. Otherwise it
            // falls through and becomes its own item with level 0.
            if (prevAchItem != null && string.IsNullOrEmpty(title) && (DateTime.TryParse(line.EndDate, out var _) != true))
            {
                if (!string.IsNullOrEmpty(line.Indicator) || !string.IsNullOrEmpty(line.IndicatorDate) || !string.IsNullOrEmpty(line.Notes) || !string.IsNullOrEmpty((line.LastName + line.FirstName).Trim()))
                {
                    // The person on a continuation row becomes a co-owner of the item above. Any
                    // co-owner or indicator issue lands on that item, not on a new one.
                    ProcessEtlCoOwner(prevAchItem, line);
                    ProcessEtlIndicator(prevAchItem, line);

                    if (string.IsNullOrEmpty(line.Notes))
                        continue;

                    // Successive note cells chain. Item note "Scope" followed by continuation note
                    // "Phase 1" leaves one note titled Scope with content Phase 1; a further
                    // continuation note "Phase 2" is appended on a new line of that content.
                    var note = prevAchItem.Notes.LastOrDefault();
                    if (note == null)
                    {
                        prevAchItem.Notes.Add(new EtlNoteModel { Content = line.Notes });
                    }
                    else if (note.Title == null)
                    {
                        note.Title = note.Content;
                        note.Content = line.Notes;
                    }
                    else
                    {
                        note.Content += "\n" + line.Notes;
                    }

                    continue;
                }
            }

            // ParentAchRowIndex is the nearest earlier item one level up. Rows L1 A (row 1), L2 B
            // (row 2) and L2 C (row 3) give B and C parent 1. A level-3 row with no earlier
            // level-2 item gets -1. OwnerId stays 0 for an unknown owner.
            var newAchItem = new EtlAchItemModel
            {
                RowIndex = line.RowIndex,
                Level = level,
                Title = title,
                Description = line.Description?.Trim() ?? "",
                EndDate = (DateTime.TryParse(line.EndDate, out DateTime endDate) == true ? endDate : null),
                OwnerId = owner?.Id ?? 0,
                OwnerName = owner != null ? (owner.FirstName + " " + owner.LastName) : $"[{line.FirstName} {line.LastName}]",
                ParentAchRowIndex = etlAchItems.LastOrDefault(x => x.Level > 0 && x.Level == level - 1 && x.RowIndex < line.RowIndex)?.RowIndex ?? -1,
                AchId = line.AchId,
                Order = (int.TryParse(line.Order, out var lineOrder) ? lineOrder : default(int?))
            };

            // Carries the parse-stage issue onto the item.
            if (!string.IsNullOrEmpty(line.Issue))
            {
                newAchItem.Issues.Add(line.Issue);
            }

            if (!string.IsNullOrWhiteSpace(line.Status))
            {
                // Only reached when a Status column exists, since line.Status is null otherwise.
                // An unknown status becomes an issue instead of being dropped.
                var status = FindStatus(achStatuses, line.Status);

                if (status == null)
                {
                    newAchItem.Issues.Add("Status '" + line.Status.Trim() + "' not recognized.");
                }
                else
                {
                    newAchItem.StatusId = status.Id;
                    newAchItem.StatusName = status.Title;
                }
            }

            if (!string.IsNullOrWhiteSpace(line.Supports))
            {
                // Keyed by row index, which is unique per item, so ResolveSupports can find the
                // cell for each item.
                supportsByRowIndex[line.RowIndex] = line.Supports;
            }

            // Issues accumulate instead of stopping at the first one, so one item can list several
            // problems.
            if (level == 0)
            {
                newAchItem.Issues.Add("Level not recognized.");
            }

            if (owner == null)
            {
                newAchItem.Issues.Add("Owner not recognized.");
            }

            // Every item needs an end date; a blank or unparseable value blocks saving.
            if (DateTime.TryParse(line.EndDate, out var _) != true)
            {
                newAchItem.Issues.Add("Date Time not recognized.");
            }

            if (line.AchId != null && achId == null)
            {
                newAchItem.Issues.Add($"Achievement with ID={line.AchId} not found.");
            }

            ProcessEtlIndicator(newAchItem, line);

            // Notes on the item's own row start its note list; later continuation rows extend it.
            if (!string.IsNullOrEmpty(line.Notes))
            {
                newAchItem.Notes.Add(new EtlNoteModel { Content = line.Notes });
            }

            etlAchItems.Add(newAchItem);

            prevAchItem = newAchItem;
        }

        // Both passes that span rows must run after every item exists. ResolveSupports needs all
        // ORDER values, and FlagDependencyIssues must see the supports links that it records.
        ResolveSupports(etlAchItems, supportsByRowIndex, eahi.Order > -1);

        FlagDependencyIssues(etlAchItems);

        // Success only means the file was read. Callers decide per item by checking that Issues is
        // empty.
        return new EtlAchResultModel
        {
            Success = true,
            Items = etlAchItems,
            HasStatusColumn = eahi.Status > -1,
            HasSupportsColumn = eahi.Supports > -1
        };
    }

    /// <summary>
    /// Unlike the direct indexing above, this returns null for an absent column or a short row
    /// instead of throwing.
    /// </summary>
    private static string OptionalField(string[] fields, int index) =>
        index > -1 && index < fields.Length ? fields[index] : null;

    // Matches the typed text against the global open statuses. The stored title
    // keeps the TYPE-## code ("H-26 - Thriving"), but users type only the display
    // part ("Thriving"), so an exact match falls back to the part after the dash.
    // Ordering (active, then order) makes the result deterministic even when
    // titles repeat.
    public static REFStatus FindStatus(IEnumerable<REFStatus> statuses, string value)
    {
        // " On Track " and "ontrack" both normalize to ontrack. A blank value normalizes to empty
        // and matches nothing.
        var wanted = NormalizeStatusTitle(value);
        if (wanted.Length == 0) return null;

        // Active statuses come first, because true sorts before false when descending, then lower
        // Order. FirstOrDefault picks by this ranking.
        var candidates = statuses.OrderByDescending(s => s.Active).ThenBy(s => s.Order).ToList();

        // Full-title matches are tried across all candidates before any short-title match, so an
        // exact title always beats a suffix match.
        return candidates.FirstOrDefault(s => NormalizeStatusTitle(s.Title) == wanted)
            ?? candidates.FirstOrDefault(s => NormalizeStatusTitle(ShortStatusTitle(s.Title)) == wanted);
    }

    // "H-26 - Thriving" -> "Thriving"; empty when the title has no dash.
    private static string ShortStatusTitle(string title)
    {
        // Takes everything after the first dash. A null title gives -1 and so an empty result,
        // which can never equal a non-empty wanted value.
        var dash = title?.IndexOf('-') ?? -1;
        return dash > -1 ? title[(dash + 1)..] : String.Empty;
    }

    // Normalized for comparison: whitespace removed, invariant lowercase.
    private static string NormalizeStatusTitle(string title) =>
        new string((title ?? String.Empty).Where(c => !char.IsWhiteSpace(c)).ToArray()).ToLowerInvariant();

    // Tokenization of the Supports cell: ";", ",", "|" and whitespace separate,
    // duplicates are dropped. Non-numeric tokens are reported, not thrown, so
    // the template can flag the row.
    public static List<int> ParseSupports(string value, out List<string> invalid)
    {
        var ids = new List<int>();
        invalid = new List<string>();

        // Example: "3; 5,3|x" gives ids 3 and 5 (the repeat is dropped) and invalid x. A null or
        // blank cell gives two empty lists.
        foreach (var token in (value ?? string.Empty).Split([';', ',', '|', ' ', '\t', '\r', '\n'], StringSplitOptions.RemoveEmptyEntries))
        {
            if (!int.TryParse(token, out var order)) invalid.Add(token);
            else if (!ids.Contains(order)) ids.Add(order);
        }

        return ids;
    }

    // Each ORDER in a Supports cell must resolve to exactly one other row of the
    // template. An accepted target is recorded in SupportsAchRowIndexes and also
    // counts as a parent of the supporter, so an edge that would close a loop
    // with the hierarchy or with earlier edges is rejected.
    public static void ResolveSupports(
        IReadOnlyList<EtlAchItemModel> items,
        IReadOnlyDictionary<int, string> supportsByRowIndex,
        bool hasOrderColumn)
    {
        // With no Supports cells there is nothing to check, even if the ORDER column is missing.
        if (supportsByRowIndex.Count == 0) return;

        // Every item with an ORDER is indexed, including ones that already have issues;
        // FlagDependencyIssues catches those targets afterwards.
        var byOrder = items.Where(x => x.Order != null).ToLookup(x => x.Order.Value);

        // Seeds each row's parent list with its hierarchy parent. Accepted supports links are
        // appended, so later loop checks see them. RowIndex is unique per item, so ToDictionary
        // cannot collide.
        var parentsByRowIndex = items.ToDictionary(
            x => x.RowIndex,
            x => x.ParentAchRowIndex > -1 ? new List<int> { x.ParentAchRowIndex } : new List<int>());

        foreach (var item in items)
        {
            if (!supportsByRowIndex.TryGetValue(item.RowIndex, out var value))
                continue;

            // Without ORDER values no cell can be resolved, so every item with a Supports cell
            // gets this one issue.
            if (!hasOrderColumn)
            {
                item.Issues.Add("Supports requires the ORDER column.");
                continue;
            }

            var orders = ParseSupports(value, out var invalid);

            foreach (var token in invalid)
            {
                item.Issues.Add("Supports value '" + token + "' is not a number.");
            }

            foreach (var order in orders)
            {
                // Indexing a lookup with an unknown ORDER returns an empty sequence, not an
                // exception.
                var targets = byOrder[order].ToList();

                if (targets.Count == 0)
                {
                    item.Issues.Add($"Supports ORDER {order} not found.");
                }
                else if (targets.Count > 1)
                {
                    item.Issues.Add($"Supports ORDER {order} is not unique.");
                }
                else if (targets[0].RowIndex == item.RowIndex)
                {
                    item.Issues.Add($"Supports ORDER {order} is the row itself.");
                }
                else if (!parentsByRowIndex[item.RowIndex].Contains(targets[0].RowIndex))
                {
                    // Walks up from the target; reaching this row means it is already an ancestor
                    // of the target. Example: row 2 sits under row 1, and row 1 supports row 2's
                    // ORDER. The walk from row 2 reaches row 1, so the link is rejected.
                    if (ContributesTo(parentsByRowIndex, targets[0].RowIndex, item.RowIndex))
                    {
                        item.Issues.Add($"Supports ORDER {order} would create a hierarchy loop.");
                    }
                    else
                    {
                        // Added to the parent list at once, so later links in this cell or in
                        // later rows are checked against it.
                        parentsByRowIndex[item.RowIndex].Add(targets[0].RowIndex);
                        item.SupportsAchRowIndexes.Add(targets[0].RowIndex);
                    }
                }
            }
        }
    }

    // True when walking up from `fromRowIndex` through its parents reaches `toRowIndex`.
    private static bool ContributesTo(Dictionary<int, List<int>> parentsByRowIndex, int fromRowIndex, int toRowIndex)
    {
        // Depth-first walk. visited stops rows reached by several paths from being expanded again,
        // so the walk ends even when ancestors are shared.
        var visited = new HashSet<int>();
        var pending = new Stack<int>();
        pending.Push(fromRowIndex);

        while (pending.Count > 0)
        {
            var current = pending.Pop();
            if (current == toRowIndex) return true;

            if (visited.Add(current) && parentsByRowIndex.TryGetValue(current, out var parents))
            {
                parents.ForEach(pending.Push);
            }
        }

        return false;
    }

    // Propagates issues: a row whose parent or supported row will not be created
    // is not created either. Repeats until nothing changes.
    public static void FlagDependencyIssues(IReadOnlyList<EtlAchItemModel> items)
    {
        // Items are in row order, so a chain under a flagged parent is usually flagged in one
        // pass, and a second pass confirms that nothing changed.
        var byRowIndex = items.ToDictionary(x => x.RowIndex);
        bool changed;

        // The loop ends because each issue text is added to an item at most once, guarded by
        // Contains. Example: rows 1←2←3 with an issue on row 1. The first pass flags row 2, then
        // row 3; the second pass adds nothing.
        do
        {
            changed = false;

            foreach (var item in items)
            {
                if (item.ParentAchRowIndex != -1
                    && byRowIndex.TryGetValue(item.ParentAchRowIndex, out var parent)
                    && parent.Issues.Count > 0
                    && !item.Issues.Contains("Parent has issues and will not be created."))
                {
                    item.Issues.Add("Parent has issues and will not be created.");
                    changed = true;
                }

                foreach (var rowIndex in item.SupportsAchRowIndexes)
                {
                    // Always present, because ResolveSupports only records row indexes taken from
                    // items.
                    var supported = byRowIndex[rowIndex];
                    var issue = $"Supported achievement (ORDER {supported.Order}) has issues and will not be created.";

                    if (supported.Issues.Count > 0 && !item.Issues.Contains(issue))
                    {
                        item.Issues.Add(issue);
                        changed = true;
                    }
                }
            }
        }
        while (changed);
    }

    /// <summary>
    /// Called for continuation rows only. Both names are required; a person missing either name is
    /// ignored without an issue.
    /// </summary>
    public void ProcessEtlCoOwner(EtlAchItemModel achItem, EtlAchLineModel line)
    {
        if (string.IsNullOrEmpty(line.FirstName) || string.IsNullOrEmpty(line.LastName))
            return;

        var coOwner = Db.Set<CORInd>().FirstOrDefault(x => x.FirstName.ToLower() == line.FirstName.ToLower() && x.LastName.ToLower() == line.LastName.ToLower());

        // A recognized co-owner keeps its Id, which SaveFromCsvAsync later uses to load the
        // person.
        if (coOwner != null)
        {
            achItem.Coowners.Add(new EtlOwnerModel { Id = coOwner.Id, Name = coOwner.FirstName + " " + coOwner.LastName });
            return;
        }

        // The unrecognized name is still shown in brackets, but the issue means the whole item is
        // not created.
        achItem.Coowners.Add(new EtlOwnerModel { Name = $"[{line.FirstName} {line.LastName}]" });
        achItem.Issues.Add("Co-owner not recognized.");
    }

    /// <summary>
    /// Shared by item rows and continuation rows, so one item can gather several indicators. An
    /// indicator needs a due date, and a due date on its own is also an issue.
    /// </summary>
    public void ProcessEtlIndicator(EtlAchItemModel achItem, EtlAchLineModel line)
    {
        if (!string.IsNullOrEmpty(line.Indicator))
        {
            if (string.IsNullOrEmpty(line.IndicatorDate))
            {
                achItem.Issues.Add("Indicator does not have a due date.");
                return;
            }

            DateTime dueDate = DateTime.Now;
            if (!DateTime.TryParse(line.IndicatorDate, out dueDate))
                achItem.Issues.Add("Indicator due date not recognized.");
            achItem.Indicators.Add(new EtlIndicatorItemModel { Title = line.Indicator, DueDate = dueDate });
            return;
        }

        if (!string.IsNullOrEmpty(line.IndicatorDate))
        {
            achItem.Issues.Add("Indicator does not have a tile, only due date.");
        }
    }

    /// <summary>
    /// Acts on the result of LoadFromCsvAsync and touches only items with no issues. Rows without
    /// an AchId get new records; rows that already carried an ID take part in linking only. AchId
    /// and Saved are written back into input, which is also the return value.
    /// </summary>
    [LogBefore("save achievements from csv with uri: {uri}")]
    public async Task<EtlAchResultModel> SaveFromCsvAsync(EtlAchResultModel input, string uri, IProgressHandler progress = null, int[] sourceIds = null, CancellationToken cancellationToken = default)
    {
        var toSave = input.Items.Where(x => x.Issues.Count == 0).ToList();
        var saveTotal = toSave.Count;
        var saveStep = StepFor(saveTotal);

        if (progress != null)
        {
            await progress.ReportProgressAsync("phase", "saving");
            await progress.ReportProgressAsync("progress", "saving", new { current = 0, total = saveTotal });
        }

        var saved = 0;
        // Caches the status model per status ID, so each distinct status is loaded once per
        // upload.
        var statusItems = new Dictionary<int, StaItemModel>();

        foreach (var rowData in toSave)
        {
            // Rows with an existing ID skip creation but are still counted, so the saving bar
            // reaches saveTotal.
            if (rowData.AchId == null)
            {
                var achModel = Utility.Achievements.GetDefault(true);
                achModel.Title = rowData.Title;
                achModel.EndDate = rowData.EndDate;

                if (rowData.StatusId != null)
                {
                    if (!statusItems.TryGetValue(rowData.StatusId.Value, out var statusItem))
                    {
                        statusItem = Db.Set<REFStatus>()
                            .AsNoTracking()
                            .Include(s => s.ItemType)
                            .Include(s => s.Subject)
                            .First(s => s.Id == rowData.StatusId.Value)
                            .ToItemModel();
                        statusItems[rowData.StatusId.Value] = statusItem;
                    }

                    achModel.Status = statusItem;
                }

                if (!string.IsNullOrWhiteSpace(rowData.Description))
                {
                    // The description goes into the first deliverable of the default model, which
                    // First requires GetDefault to supply.
                    achModel.Deliverables.First().Description = rowData.Description;
                }

                var linkTypeId = Utility.Achievements.GetDefaultIndLinkType(achModel.ItemType.Id);
                // First cannot miss for an issue-free row, because an unrecognized owner adds an
                // issue during validation and keeps the row out of toSave.
                var owner = Db.Set<CORInd>()
                    .Include(x => x.Status)
                    .Include(x => x.ItemType)
                    .First(x => x.Id == rowData.OwnerId)
                    .ToItemModel(false);

                // The owner and the co-owners share the link type derived from the default item
                // type.
                achModel.IndLinks = new List<IndItemLinkedToAchModel>
                {
                    new IndItemLinkedToAchModel(owner) { LinkTypeId = linkTypeId, LinkType = E2M.GetAch2IndLinkTypeName(linkTypeId) }
                };

                foreach (var coOwner in rowData.Coowners)
                {
                    var coOwnerLink = new IndItemLinkedToAchModel(Db.Set<CORInd>().First(x => x.Id == coOwner.Id).ToItemModel(false))
                    {
                        LinkTypeId = linkTypeId,
                        LinkType = E2M.GetAch2IndLinkTypeName(linkTypeId)
                    };
                    achModel.IndLinks.Add(coOwnerLink);
                }

                // Looked up once per created row and given to every indicator of that row.
                var indicatorStatusId = Db.Set<REFStatus>().First(st => st.InternalRef == "16").Id;

                foreach (var indicator in rowData.Indicators)
                {
                    achModel.Indicators.Add(new IndicatorItemModel
                    {
                        Title = indicator.Title,
                        Date = indicator.DueDate,
                        Status = new StaItemModel { Id = indicatorStatusId, InternalRef = "16" }
                    });
                }

                foreach (var note in rowData.Notes)
                {
                    achModel.StickyNotes.Add(new NoteItemModel
                    {
                        Title = string.IsNullOrEmpty(note.Title) ? "Initial Notes" : note.Title,
                        Text = note.Content
                    });
                }

                var created = await Utility.Achievements.CreateAsync(achModel, false, false, false);
                // Writing the new ID back lets the linking pass and RelateSourcesAsync find this
                // row.
                rowData.AchId = created.Id;
                rowData.Saved = true;
            }

            saved++;

            if (progress != null && (saved % saveStep == 0 || saved == saveTotal))
            {
                await progress.ReportProgressAsync("progress", "saving", new { current = saved, total = saveTotal });
            }
        }

        // Includes rows that were given an existing ID as well as newly created ones.
        var savedItems = input.Items.Where(x => x.Issues.Count == 0 && x.AchId != null).ToList();

        // Hierarchy parents first, then the supported rows, each as an ach-to-ach link.
        var toLink = savedItems
            .Where(x => x.ParentAchRowIndex > 0)
            .Select(x => (Item: x, ParentRowIndex: x.ParentAchRowIndex))
            .Concat(savedItems.SelectMany(x => x.SupportsAchRowIndexes.Select(rowIndex => (Item: x, ParentRowIndex: rowIndex))))
            .ToList();

        // Each tuple pairs a child item with the row index of its parent or supported row. Row
        // indexes start at 1, so ParentAchRowIndex > 0 means the item has a hierarchy parent.
        var linkTotal = toLink.Count;
        var linkStep = StepFor(linkTotal);

        // The linking phase is announced only when there is something to link.
        if (progress != null && linkTotal > 0)
        {
            await progress.ReportProgressAsync("phase", "linking");
            await progress.ReportProgressAsync("progress", "linking", new { current = 0, total = linkTotal });
        }

        var linked = 0;

        foreach (var (item, parentRowIndex) in toLink)
        {
            var childId = item.AchId.Value;
            // Resolved through the row index. A target without an AchId is skipped but still
            // counted.
            var parentId = input.Items.FirstOrDefault(x => x.RowIndex == parentRowIndex)?.AchId;

            if (parentId != null)
            {
                // Supported rows take the parent side of the same link type used for hierarchy
                // parents.
                var link = new CoreItemLinkModel
                {
                    ChildId = childId,
                    ChildType = "ach",
                    ParentId = parentId.Value,
                    ParentType = "ach",
                    LinkTypeId = 1
                };
                await Utility.Links.CreateAchToAchLink(link, true, false);
            }

            linked++;

            if (progress != null && (linked % linkStep == 0 || linked == linkTotal))
            {
                await progress.ReportProgressAsync("progress", "linking", new { current = linked, total = linkTotal });
            }
        }

        if (progress != null)
        {
            await progress.ReportProgressAsync("phase", "finalizing");
        }

        // Inheritance is rebuilt once, after every link exists, not once per link.
        await Utility.Security.RebuildAchToAchInheritanceAsync();
        // Runs last, so a cancellation here throws after records and links already exist.
        await RelateSourcesAsync(input, sourceIds, progress, cancellationToken);

        return input;
    }

    private async Task RelateSourcesAsync(EtlAchResultModel input, int[] sourceIds, IProgressHandler progress, CancellationToken cancellationToken)
    {
        // Without source IDs the phase is skipped entirely, with no progress events.
        if (sourceIds == null || sourceIds.Length == 0)
            return;

        var toRelate = input.Items.Where(x => x.Issues.Count == 0 && x.AchId != null).ToList();
        var relateTotal = toRelate.Count;

        if (relateTotal == 0)
            return;

        var relateStep = StepFor(relateTotal);

        if (progress != null)
        {
            await progress.ReportProgressAsync("phase", "relating sources");
            await progress.ReportProgressAsync("progress", "relating sources", new { current = 0, total = relateTotal });
        }

        var related = 0;

        foreach (var rowData in toRelate)
        {
            // Checked between items, outside the try, so cancellation stops the loop. An exception
            // inside AnalyzeAchAsync, cancellation included, is caught and logged, and the next
            // check then throws.
            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                await _achArtifactLinkService.AnalyzeAchAsync(rowData.AchId.Value, sourceIds, null, cancellationToken);
            }
            catch (Exception ex)
            {
                // One failing achievement does not stop the others.
                Log.Warning($"Relating sources to achievement {rowData.AchId} failed: {ex.Message}");
            }

            related++;

            if (progress != null && (related % relateStep == 0 || related == relateTotal))
            {
                await progress.ReportProgressAsync("progress", "relating sources", new { current = related, total = relateTotal });
            }
        }
    }

    /// <summary>
    /// Rebuilds inheritance again, then refreshes pending-approval notifications and suggestions
    /// for issue-free items that have both a parent and an ID; top-level rows are skipped. It
    /// relies on the AchId values that SaveFromCsvAsync writes, and it always returns true.
    /// </summary>
    public async Task<bool> GenerateSecurityAndSuggestionsAsync(EtlAchResultModel input)
    {
        await Utility.Security.RebuildAchToAchInheritanceAsync();

        foreach (var item in input.Items.Where(x => x.Issues.Count == 0 && x.ParentAchRowIndex > 0 && x.AchId != null))
        {
            var achId = item.AchId.Value;
            Utility.Notifications.UpdatePendingApprovalNotificationsByAchievement(achId, false);
            Utility.Achievements.GenerateSuggestionsForAch(achId, false);
        }

        return true;
    }
}
