/*
 * Turns a caller-supplied list of people, each tagged with a depth from 1 to 5, into an
 * organization map returned as indented JSON or as CSV text. OnExecuteAsync deserializes the
 * arguments and runs NormalizePreferredNames, which rewrites entries in place. It then runs
 * ValidateIndividuals, and any error found there returns an error object instead of a map.
 * Reporting lines are implied only by list order: each entry sits under the nearest earlier entry
 * one level above it. Both output formats keep that flat order rather than nesting objects.
 */
using System; 
using System.Collections.Generic; 
using System.Text; 
using System.Linq; 
using System.Threading.Tasks; 
using Attain.Contract.Logging; 
using Attain.Module.AI.Contract.Models; 
using Attain.Module.Sources.Contract; 
using Microsoft.Extensions.DependencyInjection; 
using Newtonsoft.Json;

namespace Attain.Module.AI.Core.Tools;

[Export(typeof(IChatTool), DependencyScope.Transient)]
public class OrganizationMapGeneratorTool : ChatToolBase
{
    public OrganizationMapGeneratorTool(ILog log) : base(log) { }

    public override string Name => "generate_organization_map";

    /// <summary>
    /// Of the rules this text states, the code enforces three: it clears preferred names that equal
    /// a first or last name, it requires every entry above Level 1 to be preceded by a possible
    /// parent, and it rejects levels outside 1 to 5. Breadth of the tree is not checked.
    /// </summary>
    public override string Description => "Generates an Organization Map from a list of individuals that belong to an organization.\r\n" +
                                          "The tool creates a hierarchical structure with up to 5 levels (L1-L5) where each individual can have direct reports below them.\r\n" +
                                          "L1 is the top of the organization (e.g. CEO/President), L2 reports to L1, L3 reports to L2, and so on.\r\n" +
                                          "If an individual reports to a parent individual, they should be defined just after that parent with the appropriate level.\r\n" +
                                          "Returns data in either JSON or CSV format compatible with the Organization Map database structure.\r\n" +
                                          "Use JSON as the default format, unless user specifically asks for CSV.\r\n" +
                                          "IMPORTANT: Never generate a linear/single-chain organization. For every manager, always identify and list all of their direct reports as siblings under them, so that the final map is a multi-branching tree and not a straight path. Organization maps must reflect both depth (multi-level) and breadth (multiple parallel reports per manager).\r\n" +
                                          "IMPORTANT: PreferredName must be a genuine alternative/nickname (e.g. 'Bob' for 'Robert'). It must never equal just the FirstName or just the LastName. Leave PreferredName null/empty unless there are specific instructions to use a particular preferred name.\r\n" +
                                          "IMPORTANT: When JSON format is requested, the result is already converted and formatted as a JSON object with metadata.\r\n" +
                                          "IMPORTANT: Do not show the result in your response message, just a summary and/or highlights. The user has direct access to the tool call result via GUI and can download it, as well.";

    protected override bool ExemptFromResultCeiling => true;

    public override bool AvailableInRealtime => false;

    /// <summary>
    /// Of the required fields, ValidateIndividuals rechecks level, firstName and lastName in code.
    /// A missing order deserializes to 0 and is passed through unchanged.
    /// </summary>
    public override object GetParametersSchema()
    {
        return new
        {
            type = "object",
            properties = new
            {
                individuals = new
                {
                    type = "array",
                    description = "Array of individuals to include in the organization map",
                    items = new
                    {
                        type = "object",
                        properties = new
                        {
                            order = new { type = "integer", description = "The order/sequence number of this individual" },
                            level = new { type = "integer", description = "The hierarchical level (1-5). L1 is top of the organization, L2-L5 are nested under previous levels (direct reports)", minimum = 1, maximum = 5 },
                            firstName = new { type = "string", description = "First name of the individual" },
                            lastName = new { type = "string", description = "Last name of the individual" },
                            preferredName = new { type = "string", description = "Preferred name/nickname of the individual (optional). Must be a genuine alternative name (e.g. 'Bob' for 'Robert') and must never equal just the FirstName or just the LastName. Leave null unless there are specific instructions to use a particular preferred name." },
                            email = new { type = "string", description = "Email address of the individual (optional)" },
                            department = new { type = "string", description = "Department the individual belongs to (optional)" }
                        },
                        required = new[] { "order", "level", "firstName", "lastName" }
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
                    description = "Identifiers of the sources that grounded this organization map. Populate this ONLY when the individuals are derived from a sources-grounded chat (i.e. generated using attached/accepted sources), using the source IDs referenced in the conversation context. Omit when the map is not based on sources.",
                    items = new { type = "integer" }
                }
            },
            required = new[] { "individuals" }
        };
    }

    public override async Task<string> OnExecuteAsync(string arguments)
    {
        try
        {
            // Newtonsoft matches property names case-insensitively, so camelCase keys fill the
            // PascalCase properties. A null argument string becomes an empty object, and a literal
            // null yields a null result; both end in the no-individuals error below. Malformed
            // JSON throws and is turned into an error object by the catch block.
            var parameters = JsonConvert.DeserializeObject<OrganizationMapParameters>(arguments ?? "{}");

            if (parameters?.Individuals == null || !parameters.Individuals.Any())
            {
                return JsonConvert.SerializeObject(new { error = "No individuals provided" });
            }

            // Mutates the IndividualItem objects in place, so both output formats, including the
            // display name built for CSV, see the cleared values.
            NormalizePreferredNames(parameters.Individuals);

            // Every entry is checked and all problems are collected, so one response can report
            // several errors, each numbered by list position from 1 rather than by Order.
            var validationErrors = ValidateIndividuals(parameters.Individuals);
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
                // Any format other than csv, ignoring case, falls through to JSON, including
                // unknown values. An explicit null outputFormat overrides the property default,
                // which is why the empty check above still supplies json.
                return GenerateCsv(parameters.Individuals);
            }
            else
            {
                // Source IDs are passed through exactly as the caller sent them; a missing list
                // becomes an empty array in the metadata.
                var jsonContent = GenerateJson(parameters.Individuals, parameters.SourceIds);
                Log.Info("Generating Organization Map in JSON format: " + jsonContent);

                return jsonContent;
            }
        }
        catch (Exception ex)
        {
            // Failures come back through the same string result as a successful map instead of
            // propagating out of the tool.
            return JsonConvert.SerializeObject(new { error = ex.Message, stackTrace = ex.StackTrace });
        }
    }

    /// <summary>
    /// Clears a preferred name that is blank or that equals the trimmed first or last name,
    /// ignoring case. Example: FirstName Robert with PreferredName ' ROBERT ' becomes null, while
    /// 'Bob' is kept. Only the comparison uses the trimmed text; a kept name is stored as given,
    /// surrounding spaces included.
    /// </summary>
    private static void NormalizePreferredNames(List<IndividualItem> individuals)
    {
        foreach (var individual in individuals)
        {
            var preferred = individual.PreferredName?.Trim();
            if (string.IsNullOrWhiteSpace(preferred))
            {
                individual.PreferredName = null;
                continue;
            }

            var matchesFirst = string.Equals(preferred, individual.FirstName?.Trim(), StringComparison.OrdinalIgnoreCase);
            var matchesLast = string.Equals(preferred, individual.LastName?.Trim(), StringComparison.OrdinalIgnoreCase);

            if (matchesFirst || matchesLast)
            {
                individual.PreferredName = null;
            }
        }
    }

    /// <summary>
    /// Checks each entry's level range, required names and parent placement, returning an empty
    /// list when all pass.
    /// </summary>
    private List<string> ValidateIndividuals(List<IndividualItem> individuals)
    {
        var errors = new List<string>();

        for (int i = 0; i < individuals.Count; i++)
        {
            var individual = individuals[i];

            // Validate level
            if (individual.Level < 1 || individual.Level > 5)
            {
                errors.Add($"Individual {i + 1}: Level must be between 1 and 5");
            }

            // Validate firstName
            if (string.IsNullOrWhiteSpace(individual.FirstName))
            {
                errors.Add($"Individual {i + 1}: FirstName is required");
            }

            // Validate lastName
            if (string.IsNullOrWhiteSpace(individual.LastName))
            {
                errors.Add($"Individual {i + 1}: LastName is required");
            }

            // Validate hierarchy - individuals should follow their parent (the person they report to)
            if (individual.Level > 1 && i > 0)
            {
                // Walks backward to find the nearest entry exactly one level up, skipping deeper
                // entries and stopping at any shallower one. Example: in levels 1,2,3,2 the last
                // entry passes via the Level 1 at the start. In 1,2,3,2,4 the Level 4 entry meets
                // a Level 2 first and fails with 'Individual 5 (Level 4): Must have a parent at
                // Level 3'.
                bool foundParent = false;
                for (int j = i - 1; j >= 0; j--)
                {
                    if (individuals[j].Level == individual.Level - 1)
                    {
                        foundParent = true;
                        break;
                    }
                    if (individuals[j].Level < individual.Level - 1)
                    {
                        break;
                    }
                }

                if (!foundParent)
                {
                    errors.Add($"Individual {i + 1} (Level {individual.Level}): Must have a parent at Level {individual.Level - 1}");
                }
            }
        }

        return errors;
    }

    /// <summary>
    /// Emits entries in input order with referenceId always null. Metadata holds the list size as
    /// totalCount and the current UTC time in round-trip ISO 8601 form.
    /// </summary>
    private string GenerateJson(List<IndividualItem> individuals, List<int> sourceIds)
    {
        var jsonIndividuals = individuals.Select(i => new
        {
            order = i.Order,
            level = i.Level,
            firstName = i.FirstName,
            lastName = i.LastName,
            preferredName = i.PreferredName,
            email = i.Email,
            department = i.Department,
            referenceId = (int?)null
        }).ToList();

        var json = new
        {
            individuals = jsonIndividuals,
            metadata = new
            {
                totalCount = individuals.Count,
                exportedAt = DateTime.UtcNow.ToString("o"),
                format = "OrganizationMap",
                sourceIds = sourceIds ?? new List<int>()
            }
        };

        // Serialize to JSON string
        var jsonString = JsonConvert.SerializeObject(json, Newtonsoft.Json.Formatting.Indented);

       // Return as plain JSON string
        return jsonString;
    }

    /// <summary>
    /// Writes one header line and one row per entry, each row holding twelve fields in header order
    /// with Id empty. The display name lands only in the L column matching the level, so a Level 2
    /// entry fills L2 and leaves L1 and L3 to L5 blank. A level outside 1 to 5 leaves all five
    /// blank. Being public and static, this method can be called without the validation in
    /// OnExecuteAsync.
    /// </summary>
    public static string GenerateCsv(List<IndividualItem> individuals)
    {
        var csv = new System.Text.StringBuilder();

        // CSV Header
        csv.AppendLine("ORDER,L1,L2,L3,L4,L5,FirstName,LastName,PreferredName,Email,Department,Id");

        foreach (var individual in individuals)
        {
            var displayName = BuildDisplayName(individual);
            var row = new List<string>
            {
                individual.Order.ToString(),
                individual.Level == 1 ? EscapeCsvValue(displayName) : "",
                individual.Level == 2 ? EscapeCsvValue(displayName) : "",
                individual.Level == 3 ? EscapeCsvValue(displayName) : "",
                individual.Level == 4 ? EscapeCsvValue(displayName) : "",
                individual.Level == 5 ? EscapeCsvValue(displayName) : "",
                EscapeCsvValue(individual.FirstName ?? ""),
                EscapeCsvValue(individual.LastName ?? ""),
                EscapeCsvValue(individual.PreferredName ?? ""),
                EscapeCsvValue(individual.Email ?? ""),
                EscapeCsvValue(individual.Department ?? ""),
                "" // Id is left empty
            };

            csv.AppendLine(string.Join(",", row));
        }

        return csv.ToString();
    }

    /// <summary>
    /// Uses PreferredName in place of FirstName when it has text, then appends LastName and trims.
    /// Example: Bob and Smith give 'Bob Smith'; a null first name with Smith gives 'Smith' rather
    /// than ' Smith'.
    /// </summary>
    private static string BuildDisplayName(IndividualItem individual)
    {
        var first = string.IsNullOrWhiteSpace(individual.PreferredName)
            ? individual.FirstName ?? ""
            : individual.PreferredName;
        var last = individual.LastName ?? "";
        return (first + " " + last).Trim();
    }

    /// <summary>
    /// OutputFormat keeps its json default only when the key is absent from the arguments; an
    /// explicit null replaces it.
    /// </summary>
    private class OrganizationMapParameters
    {
        public List<IndividualItem> Individuals { get; set; }
        public string OutputFormat { get; set; } = "json";
        public List<int> SourceIds { get; set; }
    }

    /// <summary>
    /// Level defaults to 0 when omitted, which validation rejects.
    /// </summary>
    public class IndividualItem
    {
        public int Order { get; set; }
        public int Level { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string PreferredName { get; set; }
        public string Email { get; set; }
        public string Department { get; set; }
    }
}
