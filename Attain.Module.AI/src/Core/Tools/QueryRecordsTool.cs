/*
 * Answers structured record questions: it deserializes the JSON arguments into a request, rewrites
 * and validates it, turns unit names into ids, and fixes the workspace, range favorite, time
 * window and status keyword ids. It then compiles a plan whose batches each run through the
 * security service's scoped query. The batch results are assembled into one envelope, and when a
 * paged result needs a total, a second count-only plan is compiled and run with the same context.
 * Description and GetParametersSchema build their vocabulary from QueryRegistry.Entries, so the
 * names they advertise follow the registry. Every refusal is returned as a JSON string from Error
 * or as an empty envelope, not thrown.
 */
using Attain.Contract;
using Attain.Contract.Models;
using Attain.Core.Contract.Utility;
using Attain.Module.AI.Core.Query;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;
using System.Reflection;

namespace Attain.Module.AI.Core.Tools;

/// <summary>Aggregates, groups and lists Attain records. The dimensions, measures and fields per
/// entity come from <see cref="QueryRegistry"/>. The request is validated, compiled and run
/// through the security service's scoped query, so results are limited to what the signed-in
/// user may see. The tool proposes only a structured request, never SQL.</summary>
[Export(typeof(IChatTool), DependencyScope.Scoped)]
public class QueryRecordsTool : ChatToolBase
{
    /// <summary>
    /// Source of the settings, the filter data (range favorites, fiscal year settings, cached
    /// statuses, range points), the department and organization lists, and the security service
    /// that executes each batch.
    /// </summary>
    private readonly Attain.Core.Contract.IUtilityServices _utilityServices;
    /// <summary>
    /// Supplies the account feature flags and the signed-in account, whose Id and IndividualId go
    /// into the compile context.
    /// </summary>
    private readonly Attain.Contract.IAccountContextService _accountContextService;

    /// <summary>
    /// Appended by BuildMessage only to a grouped notes query whose groupBy is achievement.
    /// </summary>
    internal const string NotesByAchievementNote =
        "Notes grouped by achievement list only achievements that have at least one note, at most top of them; an achievement without notes never appears here. " +
        "For achievements that lack notes query entity achievements with hasNotes notExists, for those that have notes with hasNotes exists.";

    /// <summary>
    /// Both services are checked here, so every later method may use them without null checks; log
    /// is passed to the base unchecked.
    /// </summary>
    public QueryRecordsTool(Attain.Contract.Logging.ILog log, Attain.Core.Contract.IUtilityServices utilityServices, Attain.Contract.IAccountContextService accountContextService)
        : base(log)
    {
        _utilityServices = utilityServices ?? throw new ArgumentNullException(nameof(utilityServices));
        _accountContextService = accountContextService ?? throw new ArgumentNullException(nameof(accountContextService));
    }

    public override string Name => "query_records";

    /// <summary>
    /// Rebuilt on every read; the entity list is joined from QueryRegistry.Entries, so a registered
    /// entity appears here without editing the text.
    /// </summary>
    public override string Description => 
        "Counts, aggregates, groups and lists Attain records across dimensions — 'how many', 'which', " +
        "'average … by department', 'over the last quarter'. Entities: " + string.Join(", ", QueryRegistry.Entries.Select(e => e.Entity)) + ". " +
        "Use it for questions ABOUT SETS of records (counts, breakdowns, durations, which-have/which-lack), and for a SLICE of records you then reason over — e.g. 'my notes' (entity notes, author me) before judging which got responses. " +
        "A breakdown by unit ('headcount by department', 'by organization') is ONE grouped query over the whole entity with no unit filter and no lookup first: the buckets carry the unit names plus a 'No department' / 'No organization' bucket, and one query per unit loses the people in no unit. " +
        "Use get_achievement_detail for the content of a specific record; indicators ACROSS achievements ('overdue indicators on my achievements', 'overdue indicators per department') are entity indicators here. " +
        "ALWAYS try this before database_query, even as an administrator: it is security-scoped, needs no schema lookup, and returns in one call; fall back to SQL only when the vocabulary cannot express the question and the error says so. " +
        "Results are always limited to what the signed-in user may see; a count of 0 can mean 'none visible to you'. " +
        "When a row's author is null, it is Unknown (saved without a signed-in user, e.g. by a system job): show it as Unknown, never derive a name from the filters. " +
        "owners and managers list every person as {id, name} (a record can have several): name them all and link each with the id in the same entry; never guess an id. " +
        "When the user asks for a field or grouping no dimension or field covers, say it is not available; never substitute another dimension for it. " +
        "Never write SQL — fill the slots; unknown names are rejected with the legal values listed.";

    public override bool AvailableInRealtime => true;

    /// <summary>
    /// Returns an anonymous object shaped as a JSON schema. Only entity is required; filter items
    /// require dimension and op, and value has no type, so any JSON value passes the schema and is
    /// checked later by validation.
    /// </summary>
    public override object GetParametersSchema()
    {
        // Collects one clause per entity, e.g. a groupable dimension named author of kind Author
        // prints as author(Author,groupable). Each clause ends with ". " and the trailing space is
        // removed by TrimEnd when the text is used.
        var vocab = new System.Text.StringBuilder();
        foreach (var entry in QueryRegistry.Entries)
        {
            vocab.Append($"{entry.Entity}: dimensions ");
            vocab.Append(string.Join(", ", entry.Dimensions.Select(
                d => $"{d.Name}({d.Kind}{(d.Groupable ? ",groupable" : string.Empty)})")));
            vocab.Append("; fields ").Append(string.Join(", ", entry.Fields.Select(f => f.Name)));
            // The measures clause is left out for an entity with no measures, so its text names
            // only dimensions and fields.
            if (entry.Measures.Count > 0)
                vocab.Append("; measures ").Append(string.Join(", ", entry.Measures.Select(m => m.Name)));
            vocab.Append(". ");
        }

        // The @ only lets the C# keyword enum be used as a member name; the serialized property is
        // named enum.
        return new
        {
            type = "object",
            properties = new
            {
                entity = new
                {
                    type = "string",
                    @enum = QueryRegistry.Entries.Select(e => e.Entity).ToArray(),
                    description = "What to query. " + vocab.ToString().TrimEnd()
                },
                filters = new
                {
                    type = "array",
                    description = "Conditions, all ANDed. " +
                        "Operators by dimension kind — Time: range {from,to} (ISO dates, at least one) or eq (one day); " +
                        "Author: eq/in/ne/notIn with \"me\" (the signed-in user) or individual ids from get_individuals — author ne \"me\" = written by other people; a note written through a proxy is the proxied person's (its author field reads '<saver> on behalf of <person>'; filter and group by that person); " +
                        "Record (achievement on notes and indicators): eq/in with achievement ids — 'notes on these achievements'; so 'which of my notes got responses' is TWO calls: my notes (author me), then notes with achievement in those ids and author ne me, judged by date; " +
                        "Individual (owner, manager): eq/in with individual ids from get_individuals or \"me\" — owner = a NAMED person's achievements (for notes/attachments/indicators: the record they hang on), never the asker's own ('my …' is Range my); manager = a person's direct manager; " +
                        "Type: eq/in with integer ids; Level (forceLevel on achievements — the Force Level of the achievement form, not its type): eq/in with integers, 0 = not forced, 1-9 = the forced level; " +
                        "Status: eq/in with \"open\" (alias \"active\") or \"closed\" (alias \"inactive\", Deleted excluded) — resolved server-side to every matching status of the entity, same open flag as get_achievements, no lookup needed — or with integer status ids from get_reference_data statuses for one specific status (e.g. critical); deleted achievements and inactive people are outside every result and count, as in the lists, unless a status filter or groupBy asks for them (e.g. status eq inactive); on notes, status is the status of the achievement the note is on; on indicators, status is the indicator's own (open, e.g. Expected, or closed) and achievementStatus its achievement's; attachments have no status; add a status filter only when the user names one (no default status here, unlike get_achievements); " +
                        "Org (organization and department are two separate unit tables; a user saying 'department' may mean either): eq/in with integer ids OR the unit's NAME as a string, resolved here against both tables — send the name the user said, no lookup first; exists/notExists with no value for 'has any department' / 'no department assigned'; " +
                        "Workspace: eq with the conversation's granted workspace id or 0 (production); " +
                        "Link (hasNotes/hasAlert/hasIndicators/hasOverdueIndicators on achievements, overdue on indicators): exists/notExists, no value — 'which achievements have/lack notes' is achievements + hasNotes exists/notExists; 'which achievements have/lack alerts' is achievements + hasAlert exists/notExists; overdue (also called 'red') indicators are indicators + overdue exists — an open indicator of an open achievement past its due date; 'achievements with overdue indicators' is achievements + hasOverdueIndicators exists; notes grouped by achievement counts notes per achievement and cannot show achievements without notes; " +
                        "Range: eq with one of " + string.Join("|", QueryRequestValidator.RangeRefs) + " — the ownership scope of the achievements, same meaning as get_achievements.range (default all = everything you can see; \"my\" = the achievements the user owns, as the My list, and is ALWAYS the filter for 'my achievements', not owner me; on notes and indicators it scopes the achievements they belong to — combine with author \"me\" for 'my notes on my achievements').",
                    items = new
                    {
                        type = "object",
                        properties = new
                        {
                            dimension = new
                            {
                                type = "string"
                            },
                            op = new
                            {
                                type = "string",
                                @enum = new[] { "eq", "in", "ne", "notIn", "range", "exists", "notExists" }
                            },
                            value = new
                            {
                                description = "Integer id, array of ids, \"me\", a status keyword, ISO date, or {from,to}; omit for exists/notExists."
                            }
                        },
                        required = new[] { "dimension", "op" }
                    }
                },
                measure = new
                {
                    type = "object",
                    description = "Aggregate instead of listing. count needs no 'of'; avg/min/max need 'of' naming one of the entity's measures. " +
                        "achievements: daysToEndDate (DEFAULT for duration/closure questions — creation to the " +
                        "outcome's end date, the business duration) or daysToClosure (creation to the first " +
                        "recorded closed status — administrative lag; covers closed records only). " +
                        "indicators: daysToDueDate (today to the due date, negative once past) or daysOverdue (days " +
                        "past due; covers overdue indicators only).",
                    properties = new
                    {
                        fn = new
                        {
                            type = "string",
                            @enum = new[] { "count", "avg", "min", "max" }
                        },
                        of = new
                        {
                            type = "string"
                        }
                    },
                    required = new[] { "fn" }
                },
                groupBy = new
                {
                    type = "string",
                    description = "A groupable dimension of the entity; requires a measure. " +
                        "Returns buckets {groupKey, groupLabel, value, rows} ordered by value; " +
                        "forceLevel buckets have no label: groupLabel is null and groupKey is the level (0 = not forced)."
                },
                timeRange = new
                {
                    type = "object",
                    description =
                        "Applied to the entity's primary time dimension (notes: modified; indicators: dueDate; attachments/achievements/individuals: created). " +
                        "Named windows resolve to the TENANT'S fiscal calendar: lastQuarter and lastYear = the last COMPLETE fiscal quarter/year; last2Years = the trailing 24 months to today. " +
                        "Or absolute from/to as ISO dates (inclusive).",
                    properties = new
                    {
                        from = new
                        { 
                            type = "string"
                        },
                        to = new
                        {
                            type = "string"
                        },
                        named = new
                        {
                            type = "string",
                            @enum = QueryRequestValidator.NamedTimeRanges.ToArray()
                        }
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
    /// Steps run in a fixed order: rewrite and validate, feature gates, unit-name resolution,
    /// account scope, workspace, range favorite, time window, statuses, compile, execute, optional
    /// total count, labelling, message. Each early return yields an error or empty-envelope string.
    /// Exceptions other than QueryCompileException from the first compile, including those from the
    /// scoped query, are not caught here.
    /// </summary>
    public override async Task<string> OnExecuteAsync(string arguments)
    {
        // DeserializeObject returns null for the JSON literal null, so an all-null request stands
        // in and validation runs on it instead of a null reference.
        var request = JsonConvert.DeserializeObject<QueryRecordsRequest>(arguments)
            ?? new QueryRecordsRequest(null, null, null, null, null, null, null);
        // Both rewrites run before Validate, so the validator and every later step see the
        // rewritten request.
        request = QueryRequestValidator.WithoutEmptyTimeRange(QueryRequestValidator.NormalizeStatusKeywordOps(request));

        // A valid result is what later steps rely on; for example, the entity lookup below uses
        // the null-forgiving operator on that basis.
        var validation = QueryRequestValidator.Validate(request);
        if (!validation.IsValid)
        {
            // Null when the entity itself is unknown; then only the plain validation errors are
            // returned. Units are loaded only when some filter is an unknown dimension name, so
            // other invalid requests cost no unit lookups.
            var vetoed = QueryRegistry.Get(request.Entity);
            // Unit names are runtime data, so the error must carry their resolution too.
            if (vetoed != null && QueryUnitResolver.UnknownDimensionNameFilters(vetoed, request.Filters).Count > 0)
            {
                var hintUnits = await LoadUnitsAsync();
                return Error("The request does not fit the query vocabulary.", QueryUnitResolver.HintUnknownDimensions(
                    vetoed, request.Filters, validation.Errors, hintUnits));
            }
            // Returned for invalid requests whose entity is unknown or that have no unknown
            // dimension-name filters.
            return Error("The request does not fit the query vocabulary.", validation.Errors);
        }

        // Relies on a valid request naming a registered entity.
        var entry = QueryRegistry.Get(request.Entity)!;

        // A hasAlert filter is answered only when alerts are enabled for the account.
        if ((request.Filters ?? Array.Empty<QueryFilter>()).Any(
                f => string.Equals(f.Dimension, "hasAlert", StringComparison.OrdinalIgnoreCase))
            && !_utilityServices.Settings.GetSetting<bool>(x => x.AchAlertsEnabled))
            return SerializeEnvelope<object>([], "QueryRecords", 0, 0,
                "Alerts are not enabled for this account; say so rather than reporting that no achievements have alerts.");

        // Without the indicators feature every answer would be a misleading zero ("overdue indicators" ⇒ "none").
        // Say so instead.
        if (ReadsIndicators(entry, request.Filters) && !_accountContextService.HasFeature((int)Attain.Contract.Enums.FeatureType.IndicatorsEnabled))
            return SerializeEnvelope<object>([], "QueryRecords", 0, 0,
                "Indicators are not enabled for this account; say so rather than reporting that there are none.");

        // Resolve unit names to ids here, so everything downstream stays id-based.
        var unit = QueryUnitResolver.UnitNameFilters(entry, request.Filters);
        // Units are loaded only when a filter carries a unit name; id-only requests skip both unit
        // lists.
        if (unit.Count > 0)
        {
            var units = await LoadUnitsAsync();
            // Any resolution error stops the call before the account is even read; otherwise the
            // resolved request replaces the original, so compiling sees ids only.
            var resolution = QueryUnitResolver.Resolve(entry, request, units);
            if (resolution.Errors.Count > 0)
                return Error("A unit name could not be resolved.", resolution.Errors);
            request = resolution.Request;
        }

        // The account supplies the Id and IndividualId that every batch is scoped to; without it
        // nothing below can run.
        var scope = _accountContextService.Get();
        if (scope is null)
            return Error("No signed-in account; the query cannot be scoped.");

        // The conversation's grant is authoritative: a model-supplied workspace filter is
        // clamped to it, never trusted.
        var filter = (request.Filters ?? Array.Empty<QueryFilter>()).FirstOrDefault(
            f => entry.Dimensions.Any(
                d => d.Kind == QueryDimensionKind.Workspace &&
                     string.Equals(d.Name, f.Dimension, StringComparison.OrdinalIgnoreCase)));
        // Three cases: a workspace filter yields the clamped id; grouping by workspace yields the
        // grant plus production, e.g. grant 7 gives [7, 0] while no grant gives [0] after
        // Distinct; otherwise the grant alone, or 0 when there is none.
        List<int> workspaceIds;
        if (filter is not null)
        {
            // Only the first workspace filter counts; its value is read as an integer and
            // ClampWorkspace either reports a violation, returned as an error, or yields the id
            // actually used.
            var clamp = ClampWorkspace(filter.Value.Value<int>());
            if (clamp.Violation is not null)
                return Error(clamp.Violation);
            workspaceIds = [clamp.EffectiveWorkspaceId];
        }
        else if (entry.Dimensions.Any(
                     d => d.Kind == QueryDimensionKind.Workspace &&
                          string.Equals(d.Name, request.GroupBy, StringComparison.OrdinalIgnoreCase)))
        {
            // Grouping by workspace spans the granted workspace and production (0).
            workspaceIds = new[] { GroundingWorkspaceId ?? 0, 0 }.Distinct().ToList();
        }
        else
        {
            // Without a workspace filter or grouping, the query covers only the conversation's
            // grant, or production (0) when there is none.
            workspaceIds = new List<int> { GroundingWorkspaceId ?? 0 };
        }

        // A range key is resolved to the tenant's configured favorite.
        FilterRangeFavoriteModel? rangeFavorite = null;
        // Only the first range filter is used. Its value is matched case-insensitively against the
        // InternalRef of the "ach" range favorites, e.g. "my" matches a favorite whose ref is
        // "MY"; an unmatched ref returns an error before compiling.
        var rangeFilter = (request.Filters ?? Array.Empty<QueryFilter>()).FirstOrDefault(
            f => entry.Dimensions.Any(
                d => d.Kind == QueryDimensionKind.Range &&
                     string.Equals(d.Name, f.Dimension, StringComparison.OrdinalIgnoreCase)));
        if (rangeFilter is not null)
        {
            // For a string token ToString gives the bare text without JSON quotes, which is what
            // is compared with InternalRef.
            var rangeRef = rangeFilter.Value!.ToString()!;
            rangeFavorite = _utilityServices.Filters.GetRangeFavorites("ach")
                .FirstOrDefault(f => string.Equals(f.InternalRef, rangeRef, StringComparison.OrdinalIgnoreCase));
            if (rangeFavorite is null)
                return Error($"Range '{rangeRef}' is not configured on this tenant.");
        }

        // The fiscal start date anchors named windows such as lastQuarter.
        var fiscal = _utilityServices.Filters.GetFiscalYearSettings();
        // The window is resolved against the current UTC time, so the same named range can cover
        // different dates on different days.
        var window = QueryTimeWindows.Resolve(request.TimeRange, fiscal.StartDate, DateTime.UtcNow);

        // Fetched once and shared by the keyword maps, the deleted check and every batch scope.
        var statuses = _utilityServices.Filters.GetCachedStatuses();
        // Keyword ids for the two fixed roots, whatever dimensions the entity has.
        var statusKeywords = new Dictionary<SecurityScopeRoot, QueryStatusKeywordIds>
        {
            [SecurityScopeRoot.Achievements] = QueryScope.StatusKeywordIds(SecurityScopeRoot.Achievements, statuses),
            [SecurityScopeRoot.Individuals] = QueryScope.StatusKeywordIds(SecurityScopeRoot.Individuals, statuses),
        };
        // One entry per distinct status subject among the entity's dimensions; Distinct is needed
        // because ToDictionary throws on a duplicate key.
        var statusKeywordsBySubject = entry.Dimensions
            .Where(d => d.StatusSubject is not null)
            .Select(d => d.StatusSubject!)
            .Distinct()
            .ToDictionary(subject => subject, subject => QueryScope.StatusKeywordIds(subject, statuses));
        // These two flags become includeDeleted and includeInactivePeople in RunBatches, so a
        // filter naming the deleted status or any status use widens the scope.
        var deleted = QueryScope.NamesDeletedStatus(entry, request.Filters, statuses);
        var usesStatus = QueryScope.UsesStatus(entry, request.Filters, request.GroupBy);

        // Built once and reused for the count plan, so the total is computed under the same
        // account, workspaces, window and keyword ids as the page.
        var context = new QueryCompileContext(scope.Id, scope.IndividualId, workspaceIds, window, statusKeywords, statusKeywordsBySubject);
        QueryPlan plan;
        // Only QueryCompileException becomes an error message here; any other exception
        // propagates.
        try
        {
            plan = QueryCompiler.Compile(request, entry, context);
        }
        catch (QueryCompileException ex)
        {
            return Error(ex.Message);
        }

        // The true argument is passed as is; the points are fetched once for all batches and the
        // count run.
        var rangePoints = _utilityServices.Filters.GetRangePoints(true);
        // Batches run one after another, and their results keep the plan's batch order for the
        // assembler.
        var batches = RunBatches(plan, statuses, rangePoints, rangeFavorite, deleted, usesStatus);
        var outcome = QueryResultAssembler.Assemble(plan, batches);
        // The total of a paged result comes from one unpaged count query.
        if (QueryResultAssembler.TotalNeedsCount(plan, batches))
        {
            // The with expression copies the request, so clearing Top and Skip on the copy leaves
            // the request used for the page untouched; a count with no paging covers every match.
            var countRequest = request with { Measure = new QueryMeasure("count", null), Top = null, Skip = null };
            var countPlan = QueryCompiler.Compile(countRequest, entry, context);
            var countBatches = RunBatches(countPlan, statuses, rangePoints, rangeFavorite, deleted, usesStatus);
            // Only CountAll is replaced; the page's items and skip stay as assembled.
            outcome = outcome with { CountAll = QueryResultAssembler.CountIds(countBatches) };
        }

        // Applied after any total is set and before the message is built, using the request's
        // groupBy.
        outcome = QueryResultAssembler.LabelMissingUnit(outcome, entry, request.GroupBy);

        // Null when there is nothing to say, in which case the envelope carries no guidance text.
        var message = BuildMessage(plan, outcome, entry, request);
        // The envelope gets the page items, the total (CountAll) and the plan's skip, so the
        // caller can page from them.
        return SerializeEnvelope<object>(outcome.Items, "QueryRecords", outcome.CountAll, plan.Skip, message);
    }

    /// <summary>
    /// Returns one row list per batch, in plan order. The scope is rebuilt for every batch from its
    /// root and workspace id, so batches over different workspaces or roots are limited separately.
    /// </summary>
    private List<IReadOnlyList<IReadOnlyDictionary<string, object>>> RunBatches(
        QueryPlan plan, IEnumerable<StaItemModel> statuses,
        IEnumerable<FilterRangePointModel> rangePoints,
        FilterRangeFavoriteModel? rangeFavorite, bool includeDeleted, bool includeInactivePeople)
    {
        // Capacity matches the batch count, since each batch adds exactly one entry.
        var rows = new List<IReadOnlyList<IReadOnlyDictionary<string, object>>>(plan.Batches.Count);
        foreach (var batch in plan.Batches)
        {
            var scope = QueryScope.Build(batch.Root, batch.WorkspaceId, statuses, rangePoints, rangeFavorite, includeDeleted, includeInactivePeople);
            try
            {
                // The batch's SQL and parameters run under the scope just built, so rows outside
                // what the user may see are excluded from that batch.
                rows.Add(_utilityServices.Security.ExecuteScopedQuery(batch.Root, scope, batch.Sql, batch.Parameters));
            }
            catch (TargetInvocationException tie) when (tie.InnerException is not null)
            {
                // Rethrow the inner exception with its original stack.
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(tie.InnerException).Throw();
            }
        }
        // An exception from any batch leaves the loop, so a partial list is never returned.
        return rows;
    }

    /// <summary>
    /// Departments are loaded before organizations, each with the argument true. A null list
    /// becomes empty and a null title becomes an empty string, so name matching never meets null;
    /// Active is carried for the resolver.
    /// </summary>
    private async Task<QueryUnits> LoadUnitsAsync()
    {
        var departments = await _utilityServices.Departments.GetDepartmentsAsync(true);
        var organizations = await _utilityServices.Organizations.GetOrganizationsAsync(true);
        return new QueryUnits(
            (departments ?? Array.Empty<DepItemModel>())
                .Select(d => new QueryUnit(d.Id, d.Title ?? string.Empty, d.Active)).ToList(),
            (organizations ?? Array.Empty<UnitItemModel>())
                .Select(o => new QueryUnit(o.Id, o.Title ?? string.Empty, o.Active)).ToList());
    }

    /// <summary>
    /// Takes the dimension already lower-cased, e.g. groupBy "Department" gives "department" in
    /// both sentences.
    /// </summary>
    internal static string SingleUnitBreakdownNote(string dimension) =>
        $"This breakdown is filtered to the {dimension}(s) named in the request and holds only those; a headcount by {dimension} across every unit, " +
        $"including the people in no {dimension}, is the same query without the {dimension} filter.";

    /// <summary>
    /// Parts are added in a fixed order: the empty-result note, the notes-by-achievement note, the
    /// filtered-unit note, then the plan's own notes.
    /// </summary>
    private static string? BuildMessage(QueryPlan plan, QueryOutcome outcome, QueryEntityEntry entry, QueryRecordsRequest request)
    {
        // The request's groupBy is used as sent, compared case-insensitively below.
        var groupBy = request.GroupBy;
        var parts = new List<string>();
        // The skip note needs a non-default shape and a skip above zero, e.g. skip 100 with no
        // items reads "fewer than 101 match"; otherwise an empty Listing gets the no-match note.
        if (outcome.Items.Count == 0 && plan.Shape != default(QueryShape) && plan.Skip > 0)
            parts.Add($"Skip {plan.Skip} is past the last row or group: fewer than {plan.Skip + 1} match. Call again with a smaller skip.");
        else if (outcome.Items.Count == 0 && plan.Shape == QueryShape.Listing)
            parts.Add("No " + entry.Entity + " match within what you can see.");

        // The entity name is compared exactly, while groupBy is compared case-insensitively.
        if (plan.Shape == QueryShape.Grouped && entry.Entity == "notes"
            && string.Equals(groupBy, "achievement", StringComparison.OrdinalIgnoreCase))
            parts.Add(NotesByAchievementNote);

        // Applies when grouping by an Org dimension that is also filtered with eq or in, e.g.
        // groupBy department with department eq "Sales": the buckets then hold only the named
        // units.
        if (plan.Shape == QueryShape.Grouped && groupBy != null
            && entry.Dimensions.Any(d => d.Kind == QueryDimensionKind.Org
                                         && string.Equals(d.Name, groupBy, StringComparison.OrdinalIgnoreCase)))
        {
            if ((request.Filters ?? Array.Empty<QueryFilter>()).Any(
                    f => string.Equals(f.Dimension, groupBy, StringComparison.OrdinalIgnoreCase)
                         && f.Op != null
                         && (f.Op.Equals("eq", StringComparison.OrdinalIgnoreCase)
                             || f.Op.Equals("in", StringComparison.OrdinalIgnoreCase))))
                parts.Add(SingleUnitBreakdownNote(groupBy.ToLowerInvariant()));
        }

        // The plan's notes always follow the tool's own notes.
        parts.AddRange(plan.Notes);
        // Null rather than an empty string, so no message is sent when there is nothing to say.
        if (parts.Count == 0)
            return null;
        // Each part gets a closing period when it lacks one, then all are joined with single
        // spaces.
        return string.Join(" ", parts.Select(p => p.EndsWith('.') ? p : p + "."));
    }

    /// <summary>
    /// True for the indicators entry, or for any entity filtered on hasIndicators or
    /// hasOverdueIndicators, compared case-insensitively; this decides the indicators feature
    /// check.
    /// </summary>
    private static bool ReadsIndicators(QueryEntityEntry entry, IReadOnlyList<QueryFilter>? filters) =>
        entry == QueryRegistry.Indicators
        || (filters ?? Array.Empty<QueryFilter>()).Any(
            f => string.Equals(f.Dimension, "hasIndicators", StringComparison.OrdinalIgnoreCase)
                 || string.Equals(f.Dimension, "hasOverdueIndicators", StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Serialized with Newtonsoft defaults, so a missing details list appears as null;
    /// metadata.status is always "Error", and the output is indented.
    /// </summary>
    private static string Error(string message, IReadOnlyList<string>? details = null) =>
        JsonConvert.SerializeObject(
            new { error = message, details, metadata = new { status = "Error" } },
            Formatting.Indented);
}
