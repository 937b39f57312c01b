/*
 * Reads an uploaded CSV of achievements with up to five title levels into checked import items,
 * and later stores the items that passed. LoadFromCsvAsync splits each record with ParseCsvLine,
 * folds title-less continuation rows into the item above, and records every problem in that item's
 * Issues list instead of stopping. SaveFromCsvAsync takes the same result, creates only items
 * whose Issues list is empty, writes their new IDs back, links children to parents, rebuilds
 * inherited access and relates the chosen sources. Row indexes are the key shared between phases,
 * and each phase reports progress in ticks sized by StepFor.
 */
namespace Attain.Core.Admin;

using Attain.Contract;
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Configuration;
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

[ServiceFilter]
[ServiceExport(typeof(ILoadAchievementsAdminService), typeof(IAdminService), DependencyScope.Instance)]
public class LoadAchievementsAdminService : AdminService, ILoadAchievementsAdminService
{
    // 5% granularity per phase: progress is reported about 20 times per phase.
    private const int TargetTicksPerPhase = 20;

    /// <summary>
    /// Used only by RelateSourcesAsync; it is the one dependency the constructor adds beyond the
    /// base ones.
    /// </summary>
    private readonly IAchArtifactLinkService _achArtifactLinkService;

    /// <summary>
    /// Example: 45 items give a step of 2, so ticks fire at 2, 4 … 44 and at 45. Fewer than 20
    /// items, or none, give 0, which Math.Max lifts to 1 so the modulo checks never divide by zero.
    /// </summary>
    private static int StepFor(int total) => Math.Max(1, total / TargetTicksPerPhase);

    public LoadAchievementsAdminService(
        CoreDependencies coreDependencies,
        IAchArtifactLinkService achArtifactLinkService)
        : base(coreDependencies)
    {
        _achArtifactLinkService = achArtifactLinkService;
    }

    /// <summary>
    /// Quote characters are never copied into a field, and an unescaped quote toggles quoted mode
    /// wherever it appears, so a,"b,c","d""e" yields a, then b,c, then d"e.
    /// </summary>
    public static List<string> ParseCsvLine(string line)
    {
        var result = new List<string>();
        var current = new StringBuilder();
        bool inQuotes = false;

        for (int i = 0; i < line.Length; i++)
        {
            char c = line[i];

            if (c == '"')
            {
                // A doubled quote counts as an escape only inside quotes; outside them the pair
                // toggles quoted mode on and off and adds nothing. Skipping the index keeps the
                // second quote from toggling the mode back.
                if (inQuotes && i + 1 < line.Length && line[i + 1] == '"')
                {
                    // Escaped quote
                    current.Append('"');
                    i++; // Skip the next quote
                }
                else
                {
                    inQuotes = !inQuotes;
                }
            }
            else if (c == ',' && !inQuotes)
            {
                result.Add(current.ToString());
                current.Clear();
            }
            else
            {
                current.Append(c);
            }
        }

        // The last field is added after the loop, so an empty line yields one empty field and a
        // trailing comma yields a final empty field; the result never has zero entries.
        result.Add(current.ToString());
        return result;
    }

    /// <summary>
    /// Only parses and validates; the database is only read here. Rows are judged later by whether
    /// their Issues list is empty, and SaveFromCsvAsync is the step that acts on this result.
    /// </summary>
    [LogBefore("load achievements from csv with uri: {uri}")]
    public async Task<EtlAchResultModel> LoadFromCsvAsync(byte[] data, string uri, IProgressHandler progress = null)
    {
        // Decode the data as UTF-8
        var content = Encoding.UTF8.GetString(data).TrimStart('\uFEFF');


        // The BOM is trimmed before this check, so a file holding only a BOM also counts as empty.
        if (content == null || content.Length == 0)
        {
            Log.Warning("Error when loading achievements from csv: file is empty.");
            return new EtlAchResultModel { Success = false, ErrorMessage = "The file is empty." };
        }

        // The split drops blank lines, so a header alone, or a header followed only by blank
        // lines, counts as empty. Because blank lines vanish, RowIndex values below count
        // non-blank lines, not physical file lines.
        var csvLines = content.Split(new string[] { "\r\n", "\n", "\r" }, StringSplitOptions.RemoveEmptyEntries);
        if (csvLines.Length == 0 || csvLines.Length == 1)
        {
            Log.Warning("Error when loading achievements from csv: file is empty.");
            return new EtlAchResultModel { Success = false, ErrorMessage = "The file is empty." };
        }

        // Headers match case-insensitively with spaces removed, so "End Date" maps to enddate. The
        // header is split on plain commas rather than with ParseCsvLine, and an absent column gets
        // index -1.
        var header = csvLines[0].ToLower().Trim().Split(',').Select(h => h.Replace(" ", "").Trim()).ToList();

        // L1–L5, Description (or Deliverable), EndDate and either Owner or FirstName/LastName are
        // indexed directly below; if one is absent, every row throws on fields[-1] and lands in
        // the catch. The remaining columns are optional.
        var eahi = new EtlAchHeaderIndexModel
        {
            L1 = header.IndexOf("l1"),
            L2 = header.IndexOf("l2"),
            L3 = header.IndexOf("l3"),
            L4 = header.IndexOf("l4"),
            L5 = header.IndexOf("l5"),
            Description = (header.IndexOf("description") > -1 ? header.IndexOf("description") : header.IndexOf("deliverable")),
            EndDate = header.IndexOf("enddate"),
            LastName = header.IndexOf("lastname"),
            FirstName = header.IndexOf("firstname"),
            AchId = header.IndexOf("id"), // Refers to the achievement ID.
            Indicator = header.IndexOf("indicator"),
            IndicatorDate = header.IndexOf("indicatordate"),
            Owner = header.IndexOf("owner"),
            Notes = header.IndexOf("notes")
        };

        // Holds the last row with exactly one title, used only so that later title-less rows can
        // be flagged.
        EtlAchLineModel prevAchLine = null;
        List<EtlAchLineModel> etlAchLines = new List<EtlAchLineModel>();
        int totalRecords = csvLines.Count();

        // Parse phase
        int parseTotal = totalRecords - 1;
        // parseTotal excludes the header row, so the counter matches the data rows.
        int parseStep = StepFor(parseTotal);
        if (progress != null)
        {
            // Each phase sends a phase event, then a zero-progress event, so the bar resets before
            // any ticks.
            await progress.ReportProgressAsync("phase", "parsing");
            await progress.ReportProgressAsync("progress", "parsing", (0, parseTotal));
        }

        // Starts at 1 to skip the header; the last i equals parseTotal, which forces the final
        // tick.
        for (int i = 1; i < totalRecords; i++)
        {
            // ReportProgress only every parseStep-th row.
            if (progress != null)
            {
                if (i % parseStep == 0 || i == parseTotal)
                {
                    await progress.ReportProgressAsync("progress", "parsing", (i, parseTotal));
                }
            }

            var row = ParseCsvLine(csvLines[i]);

            var fields = row.ToArray();

            try
            {
                // Rows whose cells are all blank leave no entry at all; the progress tick above
                // has already counted them.
                if (fields.Length > 0 && fields.All(f => string.IsNullOrWhiteSpace(f)))
                {
                    continue; // If the line is empty, skip it.
                }

                // With an Owner column the first space-separated word becomes the first name and
                // the last word the last name, so "A B C" gives A and C, and a one-word owner
                // fills both names with that word. A non-numeric ID makes int.Parse throw, and a
                // row shorter than the header throws on indexing; both land in the catch.
                var etlAchLine = new EtlAchLineModel
                {
                    RowIndex = i,
                    L1 = fields[eahi.L1],
                    L2 = fields[eahi.L2],
                    L3 = fields[eahi.L3],
                    L4 = fields[eahi.L4],
                    L5 = fields[eahi.L5],
                    Description = fields[eahi.Description],
                    EndDate = fields[eahi.EndDate],
                    LastName = eahi.Owner > -1 ? fields[eahi.Owner].Split(' ').LastOrDefault() : fields[eahi.LastName],
                    FirstName = eahi.Owner > -1 ? fields[eahi.Owner].Split(' ').FirstOrDefault() : fields[eahi.FirstName],
                    AchId = (eahi.AchId != -1 && !string.IsNullOrWhiteSpace(fields[eahi.AchId])) ? int.Parse(fields[eahi.AchId]) : null,
                    Indicator = eahi.Indicator == -1 ? null : fields[eahi.Indicator],
                    IndicatorDate = eahi.IndicatorDate == -1 ? null : fields[eahi.IndicatorDate],
                    Notes = eahi.Notes == -1 ? null : fields[eahi.Notes]
                };
                int levels = (!string.IsNullOrWhiteSpace(etlAchLine.L1) ? 1 : 0) +
                        (!string.IsNullOrWhiteSpace(etlAchLine.L2) ? 1 : 0) +
                        (!string.IsNullOrWhiteSpace(etlAchLine.L3) ? 1 : 0) +
                        (!string.IsNullOrWhiteSpace(etlAchLine.L4) ? 1 : 0) +
                        (!string.IsNullOrWhiteSpace(etlAchLine.L5) ? 1 : 0);

                // A title-less row is flagged only when it has no indicator and a titled row came
                // before it. The issue reaches an item only if validation makes the row its own
                // item, because continuation rows don't carry it.
                if (levels == 0 && string.IsNullOrWhiteSpace(etlAchLine.Indicator) && prevAchLine != null)
                {
                    etlAchLine.Issue = "No title defined.";
                }

                // A row with titles at several levels is still kept so the issue can be shown
                // against it; validation takes its first filled column as the level.
                if (levels > 1)
                {
                    etlAchLine.Issue = "More titles defined in one line.";
                }

                etlAchLines.Add(etlAchLine);

                if (levels == 1)
                {
                    prevAchLine = etlAchLine;
                }
            }
            catch
            {
                // Any exception in the row keeps it as an issue-only line with no titles or names.
                // In validation it never qualifies as a continuation, so it becomes its own
                // level-0 item carrying this issue.
                var etlAchLine = new EtlAchLineModel
                {
                    RowIndex = i,
                    Issue = "Data or format issue"
                };

                etlAchLines.Add(etlAchLine);
            }
        }

        // The last item created below; continuation rows merge into it.
        EtlAchItemModel prevAchItem = null;
        List<EtlAchItemModel> etlAchItems = new List<EtlAchItemModel>();

        // Validate phase
        int validateTotal = etlAchLines.Count;
        int validateStep = StepFor(validateTotal);
        if (progress != null)
        {
            await progress.ReportProgressAsync("phase", "validating");
            await progress.ReportProgressAsync("progress", "validating", (0, validateTotal));
        }
        // processed counts every line, continuations included, so the last tick reaches
        // validateTotal.
        int processed = 0;

        foreach (var line in etlAchLines)
        {
            processed++;
            if (progress != null)
            {
                if (processed % validateStep == 0 || processed == validateTotal)
                {
                    await progress.ReportProgressAsync("progress", "validating", (processed, validateTotal));
                }
            }
            // Level is the first non-blank column from L1 to L5: a title in L3 gives level 3, and
            // a row with no title gives 0.
            var level =
                !string.IsNullOrWhiteSpace(line.L1) ? 1 :
                !string.IsNullOrWhiteSpace(line.L2) ? 2 :
                !string.IsNullOrWhiteSpace(line.L3) ? 3 :
                !string.IsNullOrWhiteSpace(line.L4) ? 4 :
                !string.IsNullOrWhiteSpace(line.L5) ? 5 :
                0;

            var title =
                level == 1 ? line.L1 :
                level == 2 ? line.L2 :
                level == 3 ? line.L3 :
                level == 4 ? line.L4 :
                level == 5 ? line.L5 :
                "";

            // One query per row; the first case-insensitive exact match on both names wins when
            // several people share them. Null names, which only lines from the catch have, skip
            // the query.
            var owner = line.FirstName == null || line.LastName == null ? null : Db.Set<CORInd>().FirstOrDefault(x => x.FirstName.ToLower() == line.FirstName.ToLower() && x.LastName.ToLower() == line.LastName.ToLower());
            DateTime endDate = DateTime.Now;
            // On failure TryParse sets endDate to DateTime.MinValue, so the Now value never
            // survives; endDate is read only when isEndDateSet is true. Parsing follows the
            // current culture's date formats.
            var isEndDateSet = DateTime.TryParse(line.EndDate, out endDate);
            // Confirms that the given ID exists; achExists stays null when it doesn't, which is
            // flagged below.
            var achExists = line.AchId == null ? null : Db.Set<CORAch>().Select(x => (int?)x.Id).FirstOrDefault(x => x == line.AchId);
            // A row after an item, with no title and no parseable end date, continues that item if
            // it has an indicator, an indicator date, notes or a person; otherwise it falls
            // through and becomes its own item with level 0.
            if (prevAchItem != null && string.IsNullOrEmpty(title) && !isEndDateSet)
            {
                // Only co-owners, indicators and notes are accepted in a continuation row. 
                if (!string.IsNullOrEmpty(line.Indicator) || !string.IsNullOrEmpty(line.IndicatorDate) || !string.IsNullOrEmpty(line.Notes) || !string.IsNullOrEmpty((line.LastName + line.FirstName).Trim()))
                {
                    // The person on a continuation row becomes a co-owner of the item above, and
                    // any co-owner or indicator issue lands on that item rather than on a new one.
                    ProcessEtlCoOwner(prevAchItem, line);
                    ProcessEtlIndicator(prevAchItem, line);
                    if (string.IsNullOrEmpty(line.Notes))
                    {
                        continue;
                    }

                    // Successive note cells chain: item note "Scope" followed by continuation note
                    // "Phase 1" leaves one note titled Scope with content Phase 1, and a further
                    // "Phase 2" is appended on a new line of that content.
                    var lastNote = prevAchItem.Notes.LastOrDefault();
                    if (lastNote == null)
                    {
                        prevAchItem.Notes.Add(new EtlNoteModel { Content = line.Notes });
                        continue;
                    }

                    if (lastNote.Title == null)
                    {
                        lastNote.Title = lastNote.Content;
                        lastNote.Content = line.Notes;
                        continue;
                    }

                    lastNote.Content += "\n" + line.Notes;
                    continue;
                }
            }

            // ParentAchRowIndex is the nearest earlier item one level up: rows L1 A (row 1), L2 B
            // (row 2) and L2 C (row 3) give B and C parent 1, while a level-3 row with no earlier
            // level-2 item gets -1. OwnerId stays 0 for an unknown owner, whose typed name is
            // shown in brackets.
            var achItem = new EtlAchItemModel
            {
                RowIndex = line.RowIndex,
                Level = level,
                Title = title,
                Description = line.Description?.Trim() ?? "",
                EndDate = isEndDateSet ? endDate : null,
                OwnerId = owner != null ? owner.Id : 0,
                OwnerName = owner != null ? owner.FirstName + " " + owner.LastName : $"[{line.FirstName} {line.LastName}]",
                ParentAchRowIndex = etlAchItems.LastOrDefault(x => x.Level > 0 && x.Level == level - 1 && x.RowIndex < line.RowIndex)?.RowIndex ?? -1,
                AchId = line.AchId
            };

            if (!string.IsNullOrEmpty(line.Issue))
            {
                achItem.Issues.Add(line.Issue);
            }

            // Issues accumulate instead of stopping at the first one, so one item can list several
            // problems.
            if (level == 0)
            {
                achItem.Issues.Add("Level not recognized.");
            }

            if (owner == null)
            {
                achItem.Issues.Add("Owner not recognized.");
            }

            // Every item needs an end date; a blank or unparseable value blocks saving.
            if (!isEndDateSet)
            {
                achItem.Issues.Add("Date Time not recognized.");
            }

            if (line.AchId != null && achExists == null)
            {
                achItem.Issues.Add($"Achievement with ID={line.AchId} not found.");
            }

            // Indicators on the item's own row are checked the same way as on continuation rows.
            ProcessEtlIndicator(achItem, line);

            if (!string.IsNullOrEmpty(line.Notes))
            {
                achItem.Notes.Add(new EtlNoteModel { Content = line.Notes });
            }

            etlAchItems.Add(achItem);
            prevAchItem = achItem;
        }
        // Parents precede their children in the list, so a flag added to a parent is already
        // visible when its children are reached: rows 1←2←3 with an issue on row 1 flag row 2 and
        // then row 3 in this single pass.
        foreach (var achItem in etlAchItems)
        {
            if (achItem.ParentAchRowIndex != -1)
            {
                var parentAchItem = etlAchItems.FirstOrDefault(x => x.RowIndex == achItem.ParentAchRowIndex);
                if (parentAchItem?.Issues.Count > 0)
                {
                    achItem.Issues.Add("Parent has issues and will not be created.");
                }
            }
        }

        // Success only means the file was read; callers decide per item by checking that Issues is
        // empty.
        return new EtlAchResultModel { Success = true, Items = etlAchItems };
    }

    /// <summary>
    /// Called for continuation rows only. Both names are required; a person missing either one is
    /// ignored without an issue.
    /// </summary>
    public void ProcessEtlCoOwner(EtlAchItemModel achItem, EtlAchLineModel line)
    {
        if (string.IsNullOrEmpty(line.FirstName) || string.IsNullOrEmpty(line.LastName))
        {
            return;
        }

        var coowner = Db.Set<CORInd>().FirstOrDefault(x => x.FirstName.ToLower() == line.FirstName.ToLower() && x.LastName.ToLower() == line.LastName.ToLower());
        if (coowner != null)
        {
            // A recognized co-owner keeps its Id, which SaveFromCsvAsync later uses to load the
            // person.
            achItem.Coowners.Add(new EtlOwnerModel { Id = coowner.Id, Name = coowner.FirstName + " " + coowner.LastName });
        }
        else
        {
            // The unrecognized name is still shown in brackets, but the issue keeps the whole item
            // from being created.
            achItem.Coowners.Add(new EtlOwnerModel { Name = $"[{line.FirstName} {line.LastName}]" });
            achItem.Issues.Add("Co-owner not recognized.");
        }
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
                // Without a due date no indicator is added.
                achItem.Issues.Add($"Indicator does not have a due date.");
            }
            else
            {
                var dueDate = DateTime.Now;
                // On a failed parse dueDate becomes DateTime.MinValue; the indicator is still
                // listed, and the issue keeps the item from being saved.
                var isDueDateSet = DateTime.TryParse(line.IndicatorDate, out dueDate);
                if (!isDueDateSet)
                {
                    achItem.Issues.Add("Indicator due date not recognized.");
                }
                achItem.Indicators.Add(new EtlIndicatorItemModel { Title = line.Indicator, DueDate = dueDate });
            }
        }
        else if (!string.IsNullOrEmpty(line.IndicatorDate))
        {
            achItem.Issues.Add($"Indicator does not have a tile, only due date.");
        }
    }

    /// <summary>
    /// Touches only items with no issues. Rows without an AchId get new records; rows that already
    /// carried an ID only take part in linking and relating. AchId and Saved are written back into
    /// input, which is also the return value.
    /// </summary>
    [LogBefore("save achievements from csv with uri: {uri}")]
    public async Task<EtlAchResultModel> SaveFromCsvAsync(EtlAchResultModel input, string uri, IProgressHandler progress = null, int[] sourceIds = null, CancellationToken cancellationToken = default)
    {
        var toSave = input.Items.Where(x => x.Issues.Count == 0).ToList();
        int saveTotal = toSave.Count;
        int saveStep = StepFor(saveTotal);
        if (progress != null)
        {
            await progress.ReportProgressAsync("phase", "saving");
            await progress.ReportProgressAsync("progress", "saving", (0, saveTotal));
        }
        int saved = 0;

        foreach (var rowData in toSave)
        {
            // Rows with an existing ID skip creation but are still counted, so the saving bar
            // reaches saveTotal.
            if (rowData.AchId == null)
            {
                var achModel = Utility.Achievements.GetDefault(true);
                achModel.Title = rowData.Title;
                achModel.EndDate = rowData.EndDate;
                if (!string.IsNullOrWhiteSpace(rowData.Description))
                {
                    // The description goes into the first deliverable of the default model, which
                    // First requires GetDefault to supply.
                    achModel.Deliverables.First().Description = rowData.Description;
                }

                // The owner and all co-owners share the link type derived from the default item
                // type.
                var linkType = Utility.Achievements.GetDefaultIndLinkType(achModel.ItemType.Id);
                // First cannot miss for an issue-free row, because an unrecognized owner adds an
                // issue during validation and keeps the row out of toSave.
                var ind = Db.Set<CORInd>().Include(x => x.Status).Include(x => x.ItemType).First(x => x.Id == rowData.OwnerId).ToItemModel(false);
                achModel.IndLinks = new List<IndItemLinkedToAchModel>() {
                    new IndItemLinkedToAchModel(ind)
                    {
                        LinkTypeId = linkType, 
                        LinkType = Attain.Storage.Entities.E2M.GetAch2IndLinkTypeName(linkType)
                    }
                };

                foreach (var coOwner in rowData.Coowners)
                {
                    // Every co-owner here has an Id, because an unrecognized co-owner adds an
                    // issue that keeps the row out of toSave.
                    var coOwnerItem = Db.Set<CORInd>().First(x => x.Id == coOwner.Id).ToItemModel(false);
                    var coOwnerModel = new IndItemLinkedToAchModel(coOwnerItem)
                    {
                        LinkTypeId = linkType,
                        LinkType = Attain.Storage.Entities.E2M.GetAch2IndLinkTypeName(linkType)
                    };
                    achModel.IndLinks.Add(coOwnerModel);
                }

                // Looked up once per created row and given to every indicator of that row.
                var statusId = Db.Set<REFStatus>().First(st => st.InternalRef == "16").Id;
                foreach (var indicator in rowData.Indicators)
                {
                    achModel.Indicators.Add(new IndicatorItemModel
                    {
                        Title = indicator.Title,
                        Date = indicator.DueDate,
                        Status = new StaItemModel
                        {
                            Id = statusId,
                            InternalRef = "16"
                        }
                    });
                }

                // Notes whose title was never set by chaining get the title "Initial Notes".
                foreach (var note in rowData.Notes)
                {
                    achModel.StickyNotes.Add(new NoteItemModel
                    {
                        Title = string.IsNullOrEmpty(note.Title) ? "Initial Notes" : note.Title,
                        Text = note.Content
                    });
                }
                var savedAchievement = await Utility.Achievements.CreateAsync(achModel, false, false, false);

                // Writing the new ID back lets the linking pass and RelateSourcesAsync find this
                // row.
                rowData.AchId = savedAchievement.Id;
                rowData.Saved = true;
            }

            saved++;
            if (progress != null)
            {
                if (saved % saveStep == 0 || saved == saveTotal)
                {
                    await progress.ReportProgressAsync("progress", "saving", (saved, saveTotal));
                }
            }
        }

        // Row indexes start at 1, so ParentAchRowIndex > 0 means the item has a hierarchy parent;
        // items given an existing ID are linked as well as new ones.
        var toLink = input.Items.Where(x => x.Issues.Count == 0 && x.ParentAchRowIndex > 0 && x.AchId != null).ToList();
        int linkTotal = toLink.Count;
        int linkStep = StepFor(linkTotal);
        if (progress != null && linkTotal > 0)
        {
            await progress.ReportProgressAsync("phase", "linking");
            await progress.ReportProgressAsync("progress", "linking", (0, linkTotal));
        }
        int linked = 0;

        foreach (var rowData in toLink)
        {
            var childAchId = rowData.AchId.Value;
            // The parent always has an AchId here: a parent with issues would have flagged this
            // child, so an issue-free child's parent was either given an ID in the file or created
            // above.
            var parentAchId = input.Items.First(x => x.RowIndex == rowData.ParentAchRowIndex).AchId.Value;
            var linkModel = new CoreItemLinkModel
            {
                ChildId = childAchId,
                ChildType = "ach",
                ParentId = parentAchId,
                ParentType = "ach",
                LinkTypeId = 1
            };

            await Utility.Links.CreateAchToAchLink(linkModel, true, false);

            linked++;
            if (progress != null)
            {
                if (linked % linkStep == 0 || linked == linkTotal)
                {
                    await progress.ReportProgressAsync("progress", "linking", (linked, linkTotal));
                }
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

    /// <summary>
    /// Relates the chosen Sources module artifacts to this import's achievements. It happens last as an explicit
    /// phase, after everything else is committed.
    /// </summary>
    private async Task RelateSourcesAsync(EtlAchResultModel input, int[] sourceIds, IProgressHandler progress, CancellationToken cancellationToken)
    {
        // Without source IDs the phase is skipped with no progress events.
        if (sourceIds == null || sourceIds.Length == 0)
        {
            // Nothing selected, nothing to relate.
            return;
        }

        // Includes rows that already carried an ID as well as newly created ones.
        var toRelate = input.Items.Where(x => x.Issues.Count == 0 && x.AchId != null).ToList();
        int relateTotal = toRelate.Count;
        if (relateTotal == 0)
        {
            return;
        }

        int relateStep = StepFor(relateTotal);
        if (progress != null)
        {
            await progress.ReportProgressAsync("phase", "relating sources");
            await progress.ReportProgressAsync("progress", "relating sources", (0, relateTotal));
        }
        int related = 0;

        foreach (var rowData in toRelate)
        {
            // Checked between items, outside the try, so cancellation stops the loop; an exception
            // inside AnalyzeAchAsync, cancellation included, is caught and logged, and the next
            // check then throws.
            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                await _achArtifactLinkService.AnalyzeAchAsync(rowData.AchId.Value, sourceIds, null, cancellationToken);
            }
            catch (Exception ex)
            {
                // One failing row shouldn't sink the whole import.
                Log.Warning($"Relating sources to achievement {rowData.AchId} failed: {ex.Message}");
            }

            related++;
            if (progress != null && (related % relateStep == 0 || related == relateTotal))
            {
                await progress.ReportProgressAsync("progress", "relating sources", (related, relateTotal));
            }
        }
    }

    /// <summary>For operation with csv file data.</summary>
    /// <param name="input">parsed data which will be saved</param>
    /// <returns>true if save is successful</returns>
    public async Task<bool> GenerateSecurityAndSuggestionsAsync(EtlAchResultModel input)
    {
        // Rebuilds inheritance again, then refreshes pending-approval notifications and
        // suggestions only for issue-free items that have both a parent and an ID, so top-level
        // rows are skipped. It relies on the AchId values SaveFromCsvAsync writes and always
        // returns true.
        await Utility.Security.RebuildAchToAchInheritanceAsync();

        foreach (var rowData in input.Items.Where(x => x.Issues.Count == 0 && x.ParentAchRowIndex > 0 && x.AchId != null))
        {
            var achId = rowData.AchId.Value;

            // Create notifications and release them
            Utility.Notifications.UpdatePendingApprovalNotificationsByAchievement(achId, false);
            Utility.Achievements.GenerateSuggestionsForAch(achId, false);
        };

        return true;
    }
}
