/*
 * Turns an uploaded CSV of individuals into per-row items with a level, an in-file parent row and
 * a list of issues, then creates the clean ones. LoadFromCsvAsync decodes the file, maps header
 * names to columns, parses rows with ParseCsvLine, checks names and emails against the database
 * and runs the create model's validation without writing anything. SaveFromCsvAsync takes that
 * result back and creates only rows with no issues and no IndId, parents before children, writing
 * ids or errors onto the same items. Both report phases and throttled progress ticks through the
 * optional handler.
 */
using Attain.Contract;
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Configuration;
using Attain.Module.Sources.Contract.Models;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Attain.Storage;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using System.Text;

namespace Attain.Core.Admin
{
    /// <summary>
    /// The export attribute registers this class under both its own interface and the general admin
    /// service interface, with a scoped lifetime.
    /// </summary>
    [ServiceFilter]
    [ServiceExport(typeof(ILoadIndividualsAdminService), typeof(IAdminService), DependencyScope.Scoped)]
    public class LoadIndividualsAdminService : AdminService, ILoadIndividualsAdminService
    {
        // Aim for about this many progress ticks per long phase instead of
        // sending one message per record.
        private const int TargetTicksPerPhase = 20;

        /// <summary>
        /// Integer division sets the tick interval, with a floor of one so modulo checks never
        /// divide by zero: 45 rows give a step of 2, while 10 rows (10 / 20 = 0) or 0 rows give 1.
        /// </summary>
        private static int StepFor(int total) => Math.Max(1, total / TargetTicksPerPhase);

        // Builds the IndModel the create call receives. PreferredName and Departments are
        // normalized to null when blank; a linked account is only set when an email is present.
        private static IndModel BuildIndModel(EtlIndItemModel item)
        {
            // One email check drives three things: both linked flags and whether an account is
            // attached at all.
            bool hasEmail = !string.IsNullOrWhiteSpace(item.Email);
            var model = new IndModel
            {
                Type = "ind",
                FirstName = item.FirstName,
                LastName = item.LastName,
                PreferredName = string.IsNullOrWhiteSpace(item.PreferredName) ? null : item.PreferredName,
                Departments = string.IsNullOrWhiteSpace(item.Department) ? null : item.Department,
                Active = true,
                HasLinkedAccount = hasEmail,
                HasLinkedIdentity = hasEmail
            };

            if (hasEmail)
            {
                // The email serves as both the account name and its identity.
                model.LinkedAccount = new AccountModel
                {
                    AccName = item.Email,
                    AccPassword = "",
                    Identity = item.Email,
                    IdentityExclusive = false,
                    Active = true,
                    IdentityActive = true
                };
            }

            return model;
        }

        // Flattens a ValidationException's per-field errors into "field: message" strings so they
        // show up in the row's Issues (and the UI). Falls back to the exception message if no
        // per-field errors were captured.
        private static IEnumerable<string> FlattenValidationErrors(ValidationException vex)
        {
            // With no per-field errors, exactly one message is produced: the exception message, or
            // a fixed text when that is blank.
            if (vex.Errors == null || vex.Errors.Count == 0)
            {
                yield return string.IsNullOrWhiteSpace(vex.Message) ? "Validation failed." : vex.Message;
                yield break;
            }

            // The method is a lazy iterator, so these strings are only built when the caller
            // enumerates it, such as through AddRange.
            foreach (var e in vex.Errors)
            {
                var msg = e.Message ?? "Invalid value.";
                // A missing Source yields only the message, so "Invalid value." stands alone
                // rather than as ": Invalid value.".
                yield return string.IsNullOrWhiteSpace(e.Source) ? msg : $"{e.Source}: {msg}";
            }
        }

        public LoadIndividualsAdminService(CoreDependencies coreDependencies) : base(coreDependencies)
        {
        }

        /// <summary>
        /// Splits one line on commas outside double quotes and turns a doubled quote inside quotes
        /// into one literal quote. For a,"b,c","d""e" it returns a, b,c and d"e. It always returns
        /// at least one field, and a trailing comma adds an empty last field.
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
                    if (inQuotes && i + 1 < line.Length && line[i + 1] == '"')
                    {
                        current.Append('"');
                        i++; // skip escaped quote
                    }
                    else
                    {
                        // Any other quote only toggles the quoted state and is not copied, so
                        // ab"c,d" becomes the single field abc,d.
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

            // Adds the final field, which has no comma after it.
            result.Add(current.ToString());
            return result;
        }

        [LogBefore("load individuals from csv with uri: {uri}")]
        public async Task<EtlIndResultModel> LoadFromCsvAsync(byte[] data, string uri, IProgressHandler? progress = null)
        {
            // The decoded text can still start with a byte order mark character, which the header
            // step strips.
            var csv = Encoding.UTF8.GetString(data);

            if (string.IsNullOrEmpty(csv))
            {
                Log.Warning("Error when loading individuals from csv: file is empty.");

                return new EtlIndResultModel
                {
                    Success = false,
                    ErrorMessage = "The file is empty."
                };
            }

            // Empty lines are dropped before indexing, so a RowIndex counts non-empty lines
            // (header = 0), not physical file lines.
            var csvLines = csv.Split(["\r\n", "\n"], StringSplitOptions.RemoveEmptyEntries);

            // A file holding only a header line gets the same empty-file result as a blank one.
            if (csvLines.Length <= 1)
            {
                Log.Warning("Error when loading individuals from csv: file is empty.");

                return new EtlIndResultModel
                {
                    Success = false,
                    ErrorMessage = "The file is empty."
                };
            }

            // Header names are matched without case, spaces or a leading byte order mark, so
            // "First Name" maps to firstname. Only the first of any duplicate names is used.
            var csvHeader = csvLines[0].TrimStart('\uFEFF').ToLower().Trim().Split(',')
                .Select(h => h.Replace(" ", "").Trim()).ToList();

            // A missing column gets index -1, which GetFieldValue turns into null for every row.
            var eihi = new EtlIndHeaderIndexModel
            {
                L1 = csvHeader.IndexOf("l1"),
                L2 = csvHeader.IndexOf("l2"),
                L3 = csvHeader.IndexOf("l3"),
                L4 = csvHeader.IndexOf("l4"),
                L5 = csvHeader.IndexOf("l5"),
                FirstName = csvHeader.IndexOf("firstname"),
                LastName = csvHeader.IndexOf("lastname"),
                PreferredName = csvHeader.IndexOf("preferredname"),
                Email = csvHeader.IndexOf("email"),
                Department = csvHeader.IndexOf("department"),
                IndId = csvHeader.IndexOf("id")
            };

            var etlIndLines = new List<EtlIndLineModel>();

            // parseTotal counts the data rows only (the header line is excluded) and is
            // the denominator for the parsing progress bar.
            var totalRecords = csvLines.Length;
            var parseTotal = totalRecords - 1;
            var parseStep = StepFor(parseTotal);
            if (progress is not null)
            {
                await progress.ReportProgressAsync("phase", "parsing");
                await progress.ReportProgressAsync("progress", "parsing", new { Processed = 0, Total = parseTotal });
            }

            // The fields of the line currently being parsed; read by GetFieldValue.
            string[] fields;

            // Reads from the fields array captured from the loop, so it always sees the row
            // currently being parsed. A short row yields null rather than an out-of-range error.
            string? GetFieldValue(int columnIndex)
            {
                if (columnIndex < 0 || columnIndex >= fields.Length)
                    return null;

                return fields[columnIndex];
            }

            for (int i = 1; i < totalRecords; i++)
            {
                // A row of only commas or whitespace, such as ",,,", parses to all-blank fields
                // and is skipped by the check below.
                fields = ParseCsvLine(csvLines[i]).ToArray();
                try
                {
                    // Skip entirely blank rows.
                    if (fields.Length != 0 && fields.All(f => string.IsNullOrWhiteSpace(f)))
                        continue;

                    // A non-numeric id cell makes int.Parse throw, which the catch turns into a
                    // placeholder row holding only the RowIndex and a format issue.
                    var etlIndLine = new EtlIndLineModel
                    {
                        RowIndex = i,
                        L1 = GetFieldValue(eihi.L1),
                        L2 = GetFieldValue(eihi.L2),
                        L3 = GetFieldValue(eihi.L3),
                        L4 = GetFieldValue(eihi.L4),
                        L5 = GetFieldValue(eihi.L5),
                        FirstName = GetFieldValue(eihi.FirstName),
                        LastName = GetFieldValue(eihi.LastName),
                        PreferredName = GetFieldValue(eihi.PreferredName),
                        Email = GetFieldValue(eihi.Email),
                        Department = GetFieldValue(eihi.Department),
                        IndId = (eihi.IndId != -1 && !string.IsNullOrWhiteSpace(GetFieldValue(eihi.IndId)))
                            ? int.Parse(GetFieldValue(eihi.IndId)!)
                            : null
                    };

                    // Counts how many level columns hold a value, since a row should sit at
                    // exactly one level.
                    int filledLevels = new[] { etlIndLine.L1, etlIndLine.L2, etlIndLine.L3, etlIndLine.L4, etlIndLine.L5 }
                        .Count(v => !string.IsNullOrWhiteSpace(v));

                    if (filledLevels > 1)
                        etlIndLine.Issue = "More than one level cell filled in the same row.";

                    etlIndLines.Add(etlIndLine);
                }
                catch
                {
                    etlIndLines.Add(new EtlIndLineModel
                    {
                        RowIndex = i,
                        Issue = "Data or format issue"
                    });
                }

                // Tick the progress bar with the row index; unparseable lines still tick
                // so the bar reaches 100%.
                if (progress is not null && (i % parseStep == 0 || i == parseTotal))
                    await progress.ReportProgressAsync("progress", "parsing", new { Processed = i, Total = parseTotal });
            }

            var totalLines = etlIndLines.Count;
            var validateStep = StepFor(totalLines);
            if (progress is not null)
            {
                await progress.ReportProgressAsync("phase", "validating");
                await progress.ReportProgressAsync("progress", "validating", new { Processed = 0, Total = totalLines });
            }

            var etlIndItems = new List<EtlIndItemModel>();
            var processed = 0;

            foreach (var line in etlIndLines)
            {
                // The first filled level column sets the level, so a row with only L3 filled gets
                // 3. With none filled it gets 0, which is flagged below.
                int level = !string.IsNullOrWhiteSpace(line.L1) ? 1
                          : !string.IsNullOrWhiteSpace(line.L2) ? 2
                          : !string.IsNullOrWhiteSpace(line.L3) ? 3
                          : !string.IsNullOrWhiteSpace(line.L4) ? 4
                          : !string.IsNullOrWhiteSpace(line.L5) ? 5
                          : 0;

                CORInd? existingBySourceId = null;
                if (!string.IsNullOrWhiteSpace(line.FirstName) && !string.IsNullOrWhiteSpace(line.LastName))
                {
                    // Matches an existing individual by first and last name ignoring case. The id
                    // found fills IndId only when the file gave none, and such a row is then
                    // skipped by SaveFromCsvAsync.
                    existingBySourceId = Db.Set<CORInd>()
                        .FirstOrDefault(x => x.FirstName.ToLower() == line.FirstName.ToLower()
                                          && x.LastName.ToLower() == line.LastName.ToLower());
                }

                // The parent is the nearest earlier row exactly one level up. For rows 1 (L1), 2
                // (L2), 3 (L2) and 4 (L3), rows 2 and 3 get parent 1 and row 4 gets parent 3. A
                // row with no such earlier row, including every level-1 row, gets -1.
                var item = new EtlIndItemModel
                {
                    RowIndex = line.RowIndex,
                    Level = level,
                    FirstName = line.FirstName,
                    LastName = line.LastName,
                    PreferredName = line.PreferredName,
                    Email = line.Email,
                    Department = line.Department,
                    ParentIndRowIndex = etlIndItems.LastOrDefault(x => x.Level > 0 && x.Level == level - 1 && x.RowIndex < line.RowIndex)?.RowIndex ?? -1,
                    IndId = line.IndId ?? existingBySourceId?.Id
                };

                if (!string.IsNullOrEmpty(line.Issue))
                    item.Issues.Add(line.Issue);

                if (level == 0)
                    item.Issues.Add("Level not recognized.");

                // Email uniqueness: checked against account logins first, then account identities.
                if (!string.IsNullOrWhiteSpace(line.Email))
                {
                    // Lowercasing both sides makes the check case-insensitive. The identity table
                    // is only queried when the login is free, so the issue names the first place
                    // the email is found.
                    var login = line.Email!.ToLower();
                    bool loginTaken = Db.Set<CORAccount>().Any(a => a.Login.ToLower() == login);
                    bool identityTaken = !loginTaken && Db.Set<AccountIdentity>().Any(i => i.Identity.ToLower() == login);

                    if (loginTaken || identityTaken)
                        item.Issues.Add($"Email already in use ({(loginTaken ? "account login" : "account identity")}).");
                }

                // Project the item into the create-model shape and run its validation.
                // Any failure is surfaced as Issues so the UI can flag the row before saving.
                try { BuildIndModel(item).Validate(); }
                catch (ValidationException vex) { item.Issues.AddRange(FlattenValidationErrors(vex)); }

                // Rows with issues are still kept, so the result holds one item per parsed line
                // and problem rows can be shown.
                etlIndItems.Add(item);

                processed++;
                if (progress is not null && (processed % validateStep == 0 || processed == totalLines))
                    await progress.ReportProgressAsync("progress", "validating", new { Processed = processed, Total = totalLines });
            }

            // Resolve in-file parent references: a child whose ParentIndRowIndex points at a
            // row that has its own Issues gets an issue too.
            foreach (var item in etlIndItems)
            {
                // This single forward pass in row order is enough to reach grandchildren: a parent
                // row comes before its children, so it has already gained this issue by the time
                // its own children are checked.
                if (item.ParentIndRowIndex != -1
                    && etlIndItems.FirstOrDefault(x => x.RowIndex == item.ParentIndRowIndex)?.Issues.Count > 0)
                {
                    item.Issues.Add("Parent has issues and will not be created.");
                }
            }

            // No DB writes here: CSV loading is read-only. Persistence is done by SaveFromCsvAsync.
            return new EtlIndResultModel
            {
                Success = true,
                Items = etlIndItems
            };
        }

        [LogBefore("save individuals from csv with uri: {uri}")]
        public async Task<EtlIndResultModel> SaveFromCsvAsync(EtlIndResultModel input, string uri, IProgressHandler? progress = null)
        {
            // Process in Level order (then RowIndex) so a parent's IndId is resolved
            // before any child that references it via ParentIndRowIndex.
            var toCreate = input.Items
                .Where(x => x.Issues.Count == 0 && x.IndId == null)
                .OrderBy(x => x.Level)
                .ThenBy(x => x.RowIndex)
                .ToList();

            // The input items are changed in place and returned, so callers read the new IndId,
            // the Saved flag and any new Issues from the same objects.
            var total = toCreate.Count;
            var saveStep = StepFor(total);
            if (progress is not null)
            {
                await progress.ReportProgressAsync("phase", "saving");
                await progress.ReportProgressAsync("progress", "saving", new { Processed = 0, Total = total });
            }

            int processed = 0;
            foreach (var item in toCreate)
            {
                // Create the individual and capture the assigned IndId, or the validation/
                // exception info into Issues for the UI.
                try
                {
                    var model = BuildIndModel(item);
                    // Parent row indexes start at 1, so this excludes the -1 marker. The link is
                    // only added when the parent already has an IndId, whether from the file, a
                    // name match or an earlier create in this loop.
                    if (item.ParentIndRowIndex > 0)
                    {
                        var parent = input.Items.FirstOrDefault(x => x.RowIndex == item.ParentIndRowIndex);
                        if (parent?.IndId is not null)
                        {
                            model.IndLinks = new List<IndItemLinkedModel>
                            {
                                new() { Id = parent.IndId.Value, LinkType = "manages", LinkSide = "parent" }
                            };
                        }
                    }

                    var created = await Utility!.Individuals.CreateAsync(model, true, false);
                    // Setting IndId here lets later children in this loop link to this individual.
                    item.IndId = created.Id;
                    item.Saved = true;
                }
                catch (ValidationException vex) { item.Issues.AddRange(FlattenValidationErrors(vex)); }
                catch (Exception ex) { item.Issues.Add($"Create failed: {ex.Message}"); }

                processed++;
                // A failed row still counts as processed, so the bar reaches the total.
                if (progress is not null && (processed % saveStep == 0 || processed == total))
                    await progress.ReportProgressAsync("progress", "saving", new { Processed = processed, Total = total });
            }

            // When anything was created, rebuild the individual-to-individual inheritance.
            if (toCreate.Count > 0)
            {
                // The finalizing phase sends no progress ticks, only the phase change.
                if (progress is not null)
                    await progress.ReportProgressAsync("phase", "finalizing");

                // This runs whenever any row was queued for creation, even if every create failed.
                await Utility!.Security.RebuildIndToIndInheritanceAsync();
            }

            return input;
        }
    }

    /// <summary>
    /// The two calls run in sequence: load returns the checked items for display, and the same
    /// result is passed back to save.
    /// </summary>
    public interface ILoadIndividualsAdminService : IAdminService
    {
        Task<EtlIndResultModel> LoadFromCsvAsync(byte[] data, string uri, IProgressHandler? progress = null);
        Task<EtlIndResultModel> SaveFromCsvAsync(EtlIndResultModel input, string uri, IProgressHandler? progress = null);
    }
}
