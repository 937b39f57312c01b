/*
 * Turns a caller-supplied list of outcomes, each tagged with a depth from 1 to 5, into an outcome
 * map returned as indented JSON or as CSV text. OnExecuteAsync deserializes the arguments, rejects
 * an empty list and runs ValidateOutcomes before it picks a format. On the JSON path,
 * ReconcileSourceIds checks the caller's source IDs against the inherited GroundingSourceIds
 * before GenerateJson writes them into the metadata. Parent links are implied only by list order:
 * each outcome sits under the nearest earlier outcome one level above it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Attain.Contract.Logging;
using Attain.Module.AI.Contract.Models;
using Attain.Module.Sources.Contract;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;

namespace Attain.Module.AI.Core.Tools;

[Export(typeof(IChatTool), DependencyScope.Transient)]
public class OutcomeMapGeneratorTool : ChatToolBase
{
    public OutcomeMapGeneratorTool(ILog log) : base(log) { }

    public override string Name => "generate_outcome_map";

    /// <summary>
    /// The code enforces the title, the level range and the parent-before-child ordering described
    /// here. The owner and branching guidance are not checked.
    /// </summary>
    public override string Description => "Generates an Outcome Map from a list of achievements/outcomes.\r\n" +
                                          "The name Outcome is used interchangeably with Achievement in this context.\r\n" +
                                          "The tool creates a hierarchical structure with up to 5 levels (L1-L5) where each outcome can have sub-outcomes.\r\n" +
                                          "If the achievement is to be under a parent achievement, it should be defined just after the parent with the appropriate level.\r\n" +
                                          "Returns data in either JSON or CSV format compatible with the Outcome Map database structure.\r\n" +
                                          "Use JSON as the default format, unless user specifically asks for CSV.\r\n" +
                                          "Always show an owner, unless user specifies otherwise.\r\n" +
                                          "IMPORTANT: Never generate a linear/waterfall outcome sequence. For every outcome, always identify and list all causally necessary sibling child outcomes, so that the final map is a multi-branching tree and not a straight path. Outcome maps must reflect both depth (multi-level) and breadth (multiple parallel children per parent).\r\n" +
                                          "IMPORTANT: When JSON format is requested, the result is already converted and formatted as a JSON object with metadata.\r\n" +
                                          "IMPORTANT: Do not show the result in your response message, just a summary and/or highlights. The user has direct access to the tool call result via GUI and can download it, as well.";

    protected override bool ExemptFromResultCeiling => true;

    public override bool AvailableInRealtime => false;

    /// <summary>
    /// Among the required fields, ValidateOutcomes rechecks only level and title. A missing order
    /// becomes 0, and endDate is carried as free text with no format check.
    /// </summary>
    public override object GetParametersSchema()
    {
        return new
        {
            type = "object",
            properties = new
            {
                outcomes = new
                {
                    type = "array",
                    description = "Array of outcomes/achievements to include in the map",
                    items = new
                    {
                        type = "object",
                        properties = new
                        {
                            order = new { type = "integer", description = "The order/sequence number of this outcome" },
                            level = new { type = "integer", description = "The hierarchical level (1-5). L1 is top level, L2-L5 are nested under previous levels", minimum = 1, maximum = 5 },
                            title = new { type = "string", description = "The title/name of the outcome" },
                            description = new { type = "string", description = "Detailed description of the outcome. If this is an existing achievement, use the value from the Description field (unless it's empty)." },
                            endDate = new { type = "string", description = "Target end date for the outcome (optional, format: YYYY-MM-DD)" },
                            firstName = new { type = "string", description = "First name of the owner, a person responsible for this outcome (optional)" },
                            lastName = new { type = "string", description = "Last name of the owner, a person responsible for this outcome (optional)" }
                        },
                        required = new[] { "order", "level", "title" }
                    }
                },
                outputFormat = new
                {
                    type = "string",
                    description = "Output format: 'json' or 'csv'. Defaults to 'json'",
                    enum_values = new[] { "json", "csv" }
                },
                sourceIds = new
                {
                    type = "array",
                    description = "Optional. Identifiers of the sources that grounded this outcome map, when the outcomes are derived from a sources-grounded chat. The server records authoritative provenance from the session's grounding set, so this is advisory only: provide the specific source IDs you used when you can, otherwise omit it.",
                    items = new { type = "integer" }
                }
            },
            required = new[] { "outcomes" }
        };
    }

    public override async Task<string> OnExecuteAsync(string arguments)
    {
        try
        {
            // A null argument string becomes an empty object; both that and a literal null end in
            // the no-outcomes error. Malformed JSON throws into the catch block.
            var parameters = JsonConvert.DeserializeObject<OutcomeMapParameters>(arguments ?? "{}");

            if (parameters?.Outcomes == null || !parameters.Outcomes.Any())
            {
                return JsonConvert.SerializeObject(new { error = "No outcomes provided" });
            }

            // Every outcome is checked and all problems are returned together, numbered by list
            // position from 1.
            var validationErrors = ValidateOutcomes(parameters.Outcomes);
            if (validationErrors.Any())
            {
                return JsonConvert.SerializeObject(new { error = "Validation failed", errors = validationErrors });
            }

            // Get output format from parameters, default to JSON (or use value that was passed in the dto)
            var outputFormat = string.IsNullOrEmpty(parameters.OutputFormat) ? "json" : parameters.OutputFormat.ToLower();

            // Simulate some processing time
            await Task.Delay(50);

            // Return the requested format
            if (outputFormat?.ToLower() == "csv")
            {
                // Any outputFormat other than csv, ignoring case, produces JSON. This CSV path
                // skips source ID reconciliation, and the CSV has no source ID field.
                return GenerateCsv(parameters.Outcomes);
            }
            else
            {
                // When sources-grounded, the model's sourceIds may contain hallucinated
                // IDs (e.g. "10, 1") — keep only real grounding refs, or inject them all.
                var modelSourceIds = ReconcileSourceIds(parameters.SourceIds);
                // A null from reconciliation becomes an empty sourceIds array in the metadata.
                var jsonContent = GenerateJson(parameters.Outcomes, modelSourceIds);
                Log.Info("Generating Outcome Map in JSON format: " + jsonContent);

                return jsonContent;
            }
        }
        catch (Exception ex)
        {
            // Failures are returned as a JSON error string instead of propagating out of the tool.
            return JsonConvert.SerializeObject(new { error = ex.Message, stackTrace = ex.StackTrace });
        }
    }

    /// <summary>
    /// Returns null when the session has no grounding IDs, so any IDs the caller sent are dropped.
    /// Otherwise it keeps the caller's IDs found in the grounding set, with duplicates removed. If
    /// none survive, it returns every grounding ID and logs a warning. Example: grounding 4 and 9
    /// with caller IDs 9, 2, 9 gives [9]; caller IDs of just 2, or none at all, give [4, 9].
    /// </summary>
    private List<int> ReconcileSourceIds(List<int> modelSourceIds)
    {
        if (GroundingSourceIds == null || GroundingSourceIds.Length == 0)
        {
            return null;
        }

        // A hash set keeps each membership test in the filter below constant time.
        var grounding = GroundingSourceIds.ToHashSet();
        var valid = (modelSourceIds ?? new List<int>()).Where(grounding.Contains).Distinct().ToList();

        if (valid.Count > 0)
        {
            return valid;
        }

        Log.Warning($"generate_outcome_map: model supplied no valid sourceIds in sources-grounded session {SessionId}; injecting {GroundingSourceIds.Length} grounding source ID(s).");
        return GroundingSourceIds.ToList();
    }

    /// <summary>
    /// Applies three rules per outcome (level 1 to 5, a non-blank title, and a parent placed
    /// earlier) and returns an empty list when all pass.
    /// </summary>
    private List<string> ValidateOutcomes(List<OutcomeItem> outcomes)
    {
        var errors = new List<string>();

        for (int i = 0; i < outcomes.Count; i++)
        {
            var outcome = outcomes[i];

            // Validate level
            if (outcome.Level < 1 || outcome.Level > 5)
            {
                errors.Add($"Outcome {i + 1}: Level must be between 1 and 5");
            }

            // Validate title
            if (string.IsNullOrWhiteSpace(outcome.Title))
            {
                errors.Add($"Outcome {i + 1}: Title is required");
            }

            // Validate hierarchy - sub-outcomes should follow their parent
            if (outcome.Level > 1 && i > 0)
            {
                // Scans backward for the nearest outcome one level up, skipping deeper ones and
                // stopping at any shallower one. Example: in levels 1,2,3,3,2 the final Level 2
                // passes via the Level 1 at the start. In 1,3 the Level 3 outcome meets Level 1
                // first and gets 'Outcome 2 (Level 3): Must have a parent at Level 2'.
                bool foundParent = false;
                for (int j = i - 1; j >= 0; j--)
                {
                    if (outcomes[j].Level == outcome.Level - 1)
                    {
                        foundParent = true;
                        break;
                    }
                    if (outcomes[j].Level < outcome.Level - 1)
                    {
                        break;
                    }
                }

                if (!foundParent)
                {
                    errors.Add($"Outcome {i + 1} (Level {outcome.Level}): Must have a parent at Level {outcome.Level - 1}");
                }
            }
        }

        return errors;
    }

    /// <summary>
    /// Writes outcomes in input order with referenceId always null. Metadata holds the list size,
    /// the current UTC time in round-trip ISO 8601 form and the reconciled source IDs.
    /// </summary>
    private string GenerateJson(List<OutcomeItem> outcomes, List<int> sourceIds)
    {
        var jsonOutcomes = outcomes.Select(o => new
        {
            order = o.Order,
            level = o.Level,
            title = o.Title,
            description = o.Description,
            endDate = o.EndDate,
            firstName = o.FirstName,
            lastName = o.LastName,
            referenceId = (int?)null
        }).ToList();

        var json = new
        {
            outcomes = jsonOutcomes,
            metadata = new
            {
                totalCount = outcomes.Count,
                exportedAt = DateTime.UtcNow.ToString("o"),
                format = "OutcomeMap",
                sourceIds = sourceIds ?? new List<int>()
            }
        };

        // Serialize to JSON string
        var jsonString = JsonConvert.SerializeObject(json, Newtonsoft.Json.Formatting.Indented);

       // Return as plain JSON string
        return jsonString;
    }

    /// <summary>
    /// Writes one header plus one eleven-field row per outcome, with Id empty. The title appears
    /// only in the L column matching the level, so a Level 3 outcome fills L3 alone, and there is
    /// no separate title column. The header puts LastName before FirstName, and the row list must
    /// keep that same order.
    /// </summary>
    public static string GenerateCsv(List<OutcomeItem> outcomes)
    {
        var csv = new System.Text.StringBuilder();

        // CSV Header
        csv.AppendLine("ORDER,L1,L2,L3,L4,L5,Description,EndDate,LastName,FirstName,Id");

        foreach (var outcome in outcomes)
        {
            var row = new List<string>
            {
                outcome.Order.ToString(),
                outcome.Level == 1 ? EscapeCsvValue(outcome.Title) : "",
                outcome.Level == 2 ? EscapeCsvValue(outcome.Title) : "",
                outcome.Level == 3 ? EscapeCsvValue(outcome.Title) : "",
                outcome.Level == 4 ? EscapeCsvValue(outcome.Title) : "",
                outcome.Level == 5 ? EscapeCsvValue(outcome.Title) : "",
                EscapeCsvValue(outcome.Description ?? ""),
                EscapeCsvValue(outcome.EndDate ?? ""),
                EscapeCsvValue(outcome.LastName ?? ""),
                EscapeCsvValue(outcome.FirstName ?? ""),
                "" // Id is left empty
            };

            csv.AppendLine(string.Join(",", row));
        }

        return csv.ToString();
    }

    /// <summary>
    /// OutputFormat keeps its json default only when the key is absent; an explicit null is caught
    /// by the empty check in OnExecuteAsync.
    /// </summary>
    private class OutcomeMapParameters
    {
        public List<OutcomeItem> Outcomes { get; set; }
        public string OutputFormat { get; set; } = "json";
        public List<int> SourceIds { get; set; }
    }

    /// <summary>
    /// An omitted level deserializes to 0 and fails validation; EndDate stays a raw string.
    /// </summary>
    public class OutcomeItem
    {
        public int Order { get; set; }
        public int Level { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string EndDate { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }
}
