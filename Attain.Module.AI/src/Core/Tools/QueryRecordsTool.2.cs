/*
 * Answers questions about sets of records for a chat assistant: it turns a JSON argument string
 * into record lists, counts or grouped aggregates, limited to what the signed-in account may see.
 * Execution runs in a fixed order. The request is deserialized, its status keywords normalized and
 * the result validated against QueryRegistry. Then the account, the workspace ids, the range
 * favorite, the fiscal time window and the status keyword ids are resolved into a compile context.
 * The compiled plan's batches run one by one through the scoped query service, and the assembled
 * result is serialized. Request problems come back as JSON error strings rather than exceptions,
 * and the tool's description and parameter schema are both built from QueryRegistry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Attain.Contract.Logging;
using Attain.Contract;
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Utility;
using Attain.Module.AI.Core.Query;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Attain.Module.AI.Core.Tools;

/// <summary>
/// Registered under IChatTool with a scoped dependency lifetime.
/// </summary>
[Export(typeof(IChatTool), DependencyScope.Scoped)]
public class QueryRecordsTool (
    ILog log,
    IUtilityServices utilityServices,
    IAccountContextService accountContextService
) : ChatToolBase(log)
{
    /// <summary>
    /// Both services are checked for null at construction, so a missing registration fails when the
    /// tool is created rather than on its first query.
    /// </summary>
    private readonly IUtilityServices _utilityServices = utilityServices ?? throw new ArgumentNullException(nameof(utilityServices));
    private readonly IAccountContextService _accountContextService = accountContextService ?? throw new ArgumentNullException(nameof(accountContextService));

    public override string Name => "query_records";

    /// <summary>
    /// Expression-bodied, so the entity list is rebuilt from QueryRegistry on every read and an
    /// added registry entry appears here without editing the text.
    /// </summary>
    public override string Description => "Counts, aggregates, groups and lists Attain records across dimensions — " +
        "'how many', 'which', 'average … by department', 'over the last quarter'. " +
        $"Entities: {string.Join(", ", QueryRegistry.Entries.Select(e => e.Entity))}. " +
        "Use it for questions ABOUT SETS of records (counts, breakdowns, durations, which-have/which-lack), " +
        "and for a SLICE of records you then reason over — e.g. 'my notes' (entity notes, author me) before judging which got responses. " +
        "Use get_achievement_detail for the content of a specific record. " +
        "ALWAYS try this before database_query, even as an administrator: it is security-scoped, " +
        "needs no schema lookup, and returns in one call; fall back to SQL only when the " +
        "vocabulary cannot express the question and the error says so. " +
        "Results are always limited to what the signed-in user may see; a count of 0 can mean 'none visible to you'. " +
        "When a row's author is null, it is Unknown (saved without a signed-in user, e.g. by a system job): " +
        "show it as Unknown, never derive a name from the filters. " +
        "Link a person with the id field next to the name (ownerId, managerId); never guess an id. " +
        "When the user asks for a field or grouping no dimension or field covers, say it is not available; never substitute another dimension for it. " +
        "Never write SQL — fill the slots; unknown names are rejected with the legal values listed.";

    public override bool AvailableInRealtime => true;

    public override object GetParametersSchema()
    {
        var entityDetail = new StringBuilder();

        foreach (var entry in QueryRegistry.Entries)
        {
            // For example, an entry X with one groupable dimension d of kind Time and one field f
            // produces "X: dimensions d(Time,groupable); fields f".
            entityDetail.Append($"{entry.Entity}: dimensions ");
            entityDetail.Append(string.Join(", ", entry.Dimensions.Select(d => $"{d.Name}({d.Kind}{(d.Groupable ? ",groupable" : string.Empty)})")));
            entityDetail.Append("; fields ").Append(string.Join(", ", entry.Fields.Select(f => f.Name)));

            // Entities without measures get no measures label, rather than an empty one.
            if (entry.Measures.Count > 0)
            {
                entityDetail.Append("; measures ").Append(string.Join(", ", entry.Measures.Select(m => m.Name)));
            }

            // Every entity summary ends with ". ", and the TrimEnd below drops the trailing space
            // after the last one.
            entityDetail.Append(". ");
        }

        // Only entity is required; filters, measure, groupBy, timeRange and paging are optional
        // and validated at execution.
        return new
        {
            type = "object",
            properties = new
            {
                entity = new
                {
                    type = "string",
                    @enum = QueryRegistry.Entries.Select(e => e.Entity).ToArray(),
                    description = "What to query. " + entityDetail.ToString().TrimEnd()
                },
                filters = new
                {
                    type = "array",
                    description = "Conditions, all ANDed. Operators by dimension kind — " +
                        "Time: range {from,to} (ISO dates, at least one) or eq (one day); " +
                        "Author: eq/in/ne/notIn with \"me\" (the signed-in user) or individual ids from get_individuals — author ne \"me\" = written by other people; " +
                            "a note written through a proxy is the proxied person's (its author field reads '<saver> on behalf of <person>'; filter and group by that person); " +
                        "Record (achievement on notes): eq/in with achievement ids — 'notes on these achievements'; " +
                            "so 'which of my notes got responses' is TWO calls: my notes (author me, note the achievementId of each), then notes with achievement in those ids and author ne me, judged by date; " +
                        "Individual (owner, manager): eq/in with individual ids from get_individuals or \"me\" — owner = who owns the achievement (for notes/attachments: the record they hang on), manager = a person's direct manager; " +
                        "Type: eq/in with integer ids; " +
                        "Level (forceLevel on achievements — the Force Level of the achievement form, not its type): eq/in with integers, 0 = not forced, 1-9 = the forced level; " +
                        "Status: eq/in with \"open\" (alias \"active\") or \"closed\" (alias \"inactive\", Deleted excluded) — resolved server-side to every matching status of the entity, " +
                        "same open flag as get_achievements status open, so 'open achievements' and 'inactive people' need no lookup — " +
                        "or with integer status ids from get_reference_data statuses for one specific status (e.g. critical); " +
                        "on notes, status is the status of the achievement the note is on ('notes on my open achievements' = notes, status open, range my); attachments have no status; " +
                        "add a status filter only when the user names a status — unlike get_achievements there is no default status, so 'achievements with notes' takes none; " +
                        "Org (organization = COROrg membership, department = CORDepartment membership — two separate structures; " +
                        "a user saying 'department' may mean either, so check get_reference_data (organizations / departments) to see which one this tenant populates, " +
                        "and resolve the id there): eq/in with integer ids, exists/notExists with no value for 'has any department' / 'no department assigned'; " +
                        "Workspace: eq with the conversation's granted workspace id or 0 (production); " +
                        "Link (e.g. hasNotes): exists/notExists with no value; " +
                        $"Range: eq with one of {string.Join("|", QueryRequestValidator.RangeRefs)} — the ownership scope of the achievements, same meaning as get_achievements.range (default all = everything you can see; use \"my\" for records the user owns; on notes it scopes the achievements the notes belong to — combine with author \"me\" for 'my notes on my achievements').",
                    items = new
                    {
                        type = "object",
                        properties = new
                        {
                            dimension = new { type = "string" },
                            op = new { type = "string", @enum = new[] { "eq", "in", "ne", "notIn", "range", "exists", "notExists" } },
                            value = new { description = "Integer id, array of ids, \"me\", a status keyword, ISO date, or {from,to}; omit for exists/notExists." }
                        },
                        required = new[] { "dimension", "op" }
                    }
                },
                measure = new
                {
                    type = "object",
                    description = "Aggregate instead of listing. count needs no 'of'; avg/min/max need 'of' naming one of the entity's measures. achievements: " +
                        "daysToEndDate (DEFAULT for duration/closure questions — creation to the outcome's end date, the business duration) or " +
                        "daysToClosure (creation to the first recorded closed status — administrative lag; covers closed records only).",
                    properties = new
                    {
                        fn = new { type = "string", @enum = new[] { "count", "avg", "min", "max" } },
                        of = new { type = "string" }
                    },
                    required = new[] { "fn" }
                },
                groupBy = new
                {
                    type = "string",
                    description = "A groupable dimension of the entity; requires a measure. Returns buckets {groupKey, groupLabel, value, rows} ordered by value; " +
                        "forceLevel buckets have no label: groupLabel is null and groupKey is the level (0 = not forced)."
                },
                timeRange = new
                {
                    type = "object",
                    description = "Applied to the entity's primary time dimension (notes: modified; attachments/achievements/individuals: created). " +
                        "Named windows resolve to the TENANT'S fiscal calendar: lastQuarter and lastYear = the last COMPLETE fiscal quarter/year; last2Years = the trailing 24 months to today. " +
                        "Or absolute from/to as ISO dates (inclusive).",
                    properties = new
                    {
                        from = new { type = "string" },
                        to = new { type = "string" },
                        named = new { type = "string", @enum = QueryRequestValidator.NamedTimeRanges.ToArray() }
                    }
                },
                top = new
                {
                    type = "integer",
                    description = "Rows or buckets per page, 1–200 (default 50)."
                },
                skip = new
                {
                    type = "integer",
                    description = "Paging offset; use metadata.nextSkip from a truncated result."
                }
            },
            required = new[] { "entity" }
        };
    }

    /// <summary>
    /// Invalid vocabulary, a missing account, a workspace outside the grant, an unknown range and a
    /// QueryCompileException each return an error envelope. Exceptions raised while running batches
    /// are not caught here.
    /// </summary>
    public override async Task<string> OnExecuteAsync(string arguments)
    {
        // A null model in the arguments goes to the validator as an empty request
        var request = JsonConvert.DeserializeObject<QueryRecordsRequest>(arguments) ?? new QueryRecordsRequest(null, null, null, null, null, null, null);
        // Normalization runs before validation, so the validator and compiler both see the
        // rewritten request.
        request = QueryRequestValidator.NormalizeStatusKeywordOps(request);

        var validation = QueryRequestValidator.Validate(request);

        if (!validation.IsValid)
        {
            return Error("The request does not fit the query vocabulary.", validation.Errors);
        }

        // The entity name has passed validation at this point, so the lookup is expected to find
        // an entry.
        var entry = QueryRegistry.Get(request.Entity);

        // The account supplies the ids in the compile context, so without it no query is
        // attempted.
        var account = _accountContextService.Get();

        if (account == null)
        {
            return Error("No signed-in account; the query cannot be scoped.");
        }

        // Only the first filter naming a workspace-kind dimension, matched case-insensitively,
        // decides the workspace; its value is read as an integer.
        var workspaceFilter = (request.Filters ?? Array.Empty<QueryFilter>())
            .FirstOrDefault(f => entry.Dimensions.Any(d => d.Kind == QueryDimensionKind.Workspace && string.Equals(d.Name, f.Dimension, StringComparison.OrdinalIgnoreCase)));
        List<int> workspaceIds;

        if (workspaceFilter != null)
        {
            // An explicit filter value is clamped to the conversation's grant; a mismatch is an error, never silently rewritten.
            var clamp = ClampWorkspace(workspaceFilter.Value.Value<int>());

            // A clamp violation ends the call with the violation text as the error.
            if (clamp.Violation != null)
            {
                return Error(clamp.Violation);
            }

            workspaceIds = new List<int> { clamp.EffectiveWorkspaceId };
        }
        else if (entry.Dimensions.Any(d => d.Kind == QueryDimensionKind.Workspace && string.Equals(d.Name, request.GroupBy, StringComparison.OrdinalIgnoreCase)))
        {
            // Breakdown across what the conversation may read
            workspaceIds = new[] { GroundingWorkspaceId ?? 0, 0 }.Distinct().ToList();
        }
        else
        {
            // With neither a workspace filter nor a workspace grouping, only the grounding
            // workspace is read, or 0 when there is none. The grouping branch above reads both.
            // For example, grounding 7 gives [7, 0], and no grounding gives just [0], because
            // Distinct drops the repeated 0.
            workspaceIds = new List<int> { GroundingWorkspaceId ?? 0 };
        }

        // A range not configured on this tenant is an error, not a quietly empty answer
        var rangeFilter = (request.Filters ?? Array.Empty<QueryFilter>())
            .FirstOrDefault(f => entry.Dimensions.Any(d => d.Kind == QueryDimensionKind.Range && string.Equals(d.Name, f.Dimension, StringComparison.OrdinalIgnoreCase)));
        // Stays null when no range filter is given, and is passed as-is into every batch's scope.
        FilterRangeFavoriteModel rangeFavorite = null;

        if (rangeFilter != null)
        {
            // The range reference is the filter value's text, compared case-insensitively with
            // each favorite's InternalRef.
            var rangeRef = rangeFilter.Value.ToString();

            rangeFavorite = _utilityServices.Filters.GetRangeFavorites("ach")
                .FirstOrDefault(f => string.Equals(f.InternalRef, rangeRef, StringComparison.OrdinalIgnoreCase));

            if (rangeFavorite == null)
            {
                return Error($"Range '{rangeRef}' is not configured on this tenant.");
            }
        }

        // Named windows are resolved against the tenant's fiscal start date and the current UTC
        // time.
        var fiscalYears = _utilityServices.Filters.GetFiscalYearSettings();
        var timeWindow = QueryTimeWindows.Resolve(request.TimeRange, fiscalYears.StartDate, DateTime.UtcNow);

        // The open and closed keyword ids per security root
        var statuses = _utilityServices.Filters.GetCachedStatuses();
        // Keyword ids are precomputed for the Member and ExternalAdministrator roots only, from
        // the same cached status list later used to scope each batch.
        var statusKeywordIds = new Dictionary<SecurityScopeRoot, QueryStatusKeywordIds>
        {
            [SecurityScopeRoot.Member] = QueryScope.StatusKeywordIds(SecurityScopeRoot.Member, statuses),
            [SecurityScopeRoot.ExternalAdministrator] = QueryScope.StatusKeywordIds(SecurityScopeRoot.ExternalAdministrator, statuses)
        };

        // The compiler gets everything tenant-specific through this context; the request and the
        // registry entry carry only the vocabulary.
        var context = new QueryCompileContext(account.Id, account.IndividualId, workspaceIds, timeWindow, statusKeywordIds);

        QueryPlan plan;

        try
        {
            // Only a QueryCompileException becomes an error envelope; any other exception from
            // compilation propagates.
            plan = QueryCompiler.Compile(request, entry, context);
        }
        catch (QueryCompileException ex)
        {
            return Error(ex.Message);
        }

        var rangePoints = _utilityServices.Filters.GetRangePoints(true);
        // Range points are fetched once and shared by all batches, including those of the count
        // pass.
        var batches = RunBatches(plan, statuses, rangePoints, rangeFavorite);
        var outcome = QueryResultAssembler.Assemble(plan, batches);

        // A second count-only pass runs when page 1 does not already answer the total
        if (QueryResultAssembler.TotalNeedsCount(plan, batches))
        {
            // The with-expression copies the request but replaces the measure with a plain count
            // and clears paging, so the count covers every match, not just one page.
            var countRequest = request with { Measure = new QueryMeasure("count", null), Top = null, Skip = null };
            var countPlan = QueryCompiler.Compile(countRequest, entry, context);
            var countBatches = RunBatches(countPlan, statuses, rangePoints, rangeFavorite);

            // Only the total is taken from the count pass; the items stay those of the first pass.
            outcome = outcome with { CountAll = QueryResultAssembler.CountIds(countBatches) };
        }

        var message = BuildMessage(plan, outcome, entry);

        // All work above is synchronous; Task.FromResult only satisfies the async signature. The
        // envelope carries the page items, the total, the skip used and the optional message.
        return await Task.FromResult(SerializeEnvelope<object>(outcome.Items, "QueryRecords", outcome.CountAll, plan.Skip, message));
    }

    /// <summary>
    /// Returns one row list per batch, in plan order. Each batch is scoped by its own root and
    /// workspace id, together with the shared statuses, range points and range favorite.
    /// </summary>
    private List<IReadOnlyList<IReadOnlyDictionary<string, object>>> RunBatches(
        QueryPlan plan,
        IEnumerable<StaItemModel> statuses,
        IEnumerable<FilterRangePointModel> rangePoints,
        FilterRangeFavoriteModel rangeFavorite
    )
    {
        var batchResults = new List<IReadOnlyList<IReadOnlyDictionary<string, object>>>(plan.Batches.Count);

        foreach (var batch in plan.Batches)
        {
            var queryFilters = QueryScope.Build(batch.Root, batch.WorkspaceId, statuses, rangePoints, rangeFavorite);

            try
            {
                // The service result is cast to read-only rows of column-name-to-value
                // dictionaries, which is the shape QueryResultAssembler consumes.
                batchResults.Add((IReadOnlyList<IReadOnlyDictionary<string, object>>)_utilityServices.Security.ExecuteScopedQuery(batch.Root, queryFilters, batch.Sql, batch.Parameters));
            }
            catch (System.Reflection.TargetInvocationException tie) when (tie.InnerException != null)
            {
                // Rethrows the inner exception with its original stack trace, so callers see the
                // real failure rather than the reflection wrapper.
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(tie.InnerException).Throw();
            }
        }

        return batchResults;
    }

    /// <summary>
    /// Returns null when there is nothing to say. Otherwise a paging or empty-listing notice comes
    /// first, followed by the plan's own notes.
    /// </summary>
    private static string BuildMessage(QueryPlan plan, QueryOutcome outcome, QueryEntityEntry entry)
    {
        var parts = new List<string>();

        // For example, skip 50 with an empty page yields "fewer than 51 match", since the first 50
        // rows or groups were skipped.
        if (outcome.Items.Count == 0 && plan.Shape != QueryShape.Count && plan.Skip > 0)
        {
            // An empty page past the end must not render like an empty filter result
            parts.Add($"Skip {plan.Skip} is past the last row or group: fewer than {plan.Skip + 1} match. Call again with a smaller skip.");
        }
        else if (outcome.Items.Count == 0 && plan.Shape == QueryShape.Listing)
        {
            // Only listings get this notice; other non-count shapes with no items and no skip get
            // no message of their own.
            parts.Add($"No {entry.Entity} match within what you can see.");
        }

        parts.AddRange(plan.Notes);

        // Each part gains a final period unless it already ends with one, and the parts are joined
        // by single spaces.
        return parts.Count == 0 ? null : string.Join(" ", parts.Select(p => p.EndsWith('.') ? p : p + "."));
    }

    /// <summary>
    /// Errors use the same JSON form for every failure: the message, optional details (serialized
    /// as null when absent) and metadata type "Error", indented.
    /// </summary>
    private static string Error(string message, IReadOnlyList<string> details = null)
        => JsonConvert.SerializeObject(
            new { error = message, details, metadata = new { type = "Error" } },
            Formatting.Indented
        );
}
