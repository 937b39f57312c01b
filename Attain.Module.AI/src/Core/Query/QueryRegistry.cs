/*
 * Holds the fixed SQL vocabulary the AI query executor may use, one entry per queryable entity.
 * Each entry's join paths start from a derived table aliased q, which RootBindingSql builds from
 * the path's security root, and the dimensions, fields and measures only reference aliases those
 * joins introduce. Get resolves an entity name case-insensitively against Entries. Brace tokens
 * stay in the SQL text, and TextTokens maps them to display words. Static fields initialise in
 * textual order, so Entries must stay below the entries it lists, or it would hold nulls.
 */
using Attain.Module.AI.Core;

namespace Attain.Module.AI.Core.Query;

/// <summary>
/// The production <see cref="QueryEntityEntry"/> of every AI query entity. The chat agent can
/// only reach data through these entries: each entry binds to a security root, and its joins,
/// dimensions, fields and measures are the whole vocabulary available to it.
/// </summary>
public static class QueryRegistry
{
    /// <summary>
    /// "On behalf of" vocabulary used by the notes author expression; rendered through
    /// <see cref="TextTokens"/>.
    /// </summary>
    public const string OnBehalfOfToken = "{onBehalfOf}";

    /// <summary>Shared "unknown person" vocabulary, used wherever a saver or proxied person is unresolvable.</summary>
    public const string UnknownToken = "{unknown}";

    /// <summary>Servicewide default note type — the internal ref substituted for a NULL note type.</summary>
    public const string DefaultNoteTypeRefToken = "{defaultNoteTypeRef}";

    /// <summary>The notes entry's type expression: the stored type, else the servicewide default note type (REFType filtered to its internal ref).</summary>
    private const string NoteTypeIdSql = "COALESCE(n.TypeId, (SELECT MIN(t0.Id) FROM REFType t0 WHERE t0.InternalRef = " + DefaultNoteTypeRefToken + "))";

    /// <summary>Owner join shared by the notes, attachments, achievements and indicators entries: owners are the RoleId 3 links of the achievement.</summary>
    public const string OwnerJoinSql = "LEFT JOIN CORAchToInd own ON own.AchId = q.AchId AND own.RoleId = 3 LEFT JOIN CORInd owner ON owner.Id = own.IndId";

    /// <summary>
    /// Owner unit join shared by the achievements and indicators entries: an owner's
    /// organization and department derive from their CORIndToOrg / CORIndToDepartment
    /// memberships, joined directly. A multi-owner achievement therefore appears once per
    /// owner unit.
    /// </summary>
    public const string OwnerUnitJoinSql = "LEFT JOIN CORIndToOrg i2o ON i2o.IndId = own.IndId LEFT JOIN COROrg org ON org.Id = i2o.OrgId LEFT JOIN CORIndToDepartment i2d ON i2d.IndId = own.IndId LEFT JOIN CORDepartment dep ON dep.Id = i2d.DepartmentId";

    /// <summary>REFStatus.Subject of the indicator catalogue the indicators entry's status dimension resolves against.</summary>
    public const string IndicatorStatusSubject = "Achievement Indicator";

    /// <summary>Server-clock "today", based on UTC.</summary>
    private const string TodaySql = "CAST(GETUTCDATE() AS date)";

    /// <summary>An achievement indicator that is still live (its status row and its achievement's status row are both open) and past its due date — the shared predicate behind the indicators entry's overdue dimension, field and measure.</summary>
    private const string IndicatorOverdueSql = "(achs.[Open] = 1 AND ist.[Open] = 1 AND inc.DueDate < CAST(GETUTCDATE() AS date))";

    /// <summary>
    /// Full-name expression built from whatever person alias the caller binds.
    /// PreferredName, when set, is preferred; otherwise FirstName is used. The last name is
    /// joined with exactly one space.
    /// </summary>
    public static string PersonLabelSql(string @alias) =>
        "CASE WHEN LEN(" + @alias + ".PreferredName) > 0 THEN " + @alias + ".PreferredName ELSE " + @alias + ".FirstName END + SPACE(1) + " + @alias + ".LastName";

    /// <summary>
    /// Builds a correlated subquery for the achievements entry's owners field. It depends on the
    /// alias a being in scope, so it only fits join paths that join CORAch as a. It collects the
    /// RoleId 3 links of that achievement, orders them by link Id and serialises them with FOR JSON
    /// PATH. The result is one JSON array of id and name objects per row, which is why the field is
    /// flagged IsJson. For example, owner links 7 and 9 always come out in that order. An
    /// achievement with no owners yields NULL, because FOR JSON returns NULL for an empty result.
    /// </summary>
    private static string OwnersListSql() =>
        "(SELECT oi.Id AS id, " + PersonLabelSql("oi") + " AS name FROM CORAchToInd ox JOIN CORInd oi ON oi.Id = ox.IndId WHERE ox.AchId = a.Id AND ox.RoleId = 3 ORDER BY ox.Id FOR JSON PATH)";

    /// <summary>
    /// Builds the same kind of JSON list for the individuals entry, correlated on the alias i.
    /// CORIndToInd rows whose ChildId is the person give their managers through ParentId, ordered
    /// by link Id. The manager dimension joins mgr and so yields one row per manager. This field
    /// instead packs every manager into a single array value. A person with no manager links gets
    /// NULL. Each name uses PersonLabelSql, so PreferredName "Jo" with LastName "Lee" gives "Jo
    /// Lee", while an empty PreferredName falls back to FirstName.
    /// </summary>
    private static string ManagersListSql() =>
        "(SELECT mi.Id AS id, " + PersonLabelSql("mi") + " AS name FROM CORIndToInd mx JOIN CORInd mi ON mi.Id = mx.ParentId WHERE mx.ChildId = i.Id ORDER BY mx.Id FOR JSON PATH)";

    /// <summary>
    /// Person-label expression of the person backing an account, given the person alias and
    /// the login source SQL: trim-guarded PreferredName, else the trimmed joined legal name,
    /// else the login; NULL when none of them is set.
    /// </summary>
    public static string NotePersonNameSql(string indAlias, string loginSql) =>
        "CASE WHEN LEN(LTRIM(RTRIM(" + indAlias + ".PreferredName))) > 0 THEN LTRIM(RTRIM(" + indAlias + ".PreferredName)) " +
        "WHEN LEN(LTRIM(RTRIM(CONCAT(" + indAlias + ".FirstName, " + indAlias + ".LastName)))) > 0 THEN " +
        "LTRIM(RTRIM(CONCAT(LTRIM(RTRIM(" + indAlias + ".FirstName)), SPACE(1), LTRIM(RTRIM(" + indAlias + ".LastName))))) " +
        "WHEN LEN(LTRIM(RTRIM(" + loginSql + "))) > 0 THEN LTRIM(RTRIM(" + loginSql + ")) END";

    /// <summary>The note SAVER's label (the saving account's person, login as final fallback).</summary>
    private static string NoteSaverNameSql() => NotePersonNameSql("nai", "na.Login");

    /// <summary>The note PROXIED person's label.</summary>
    private static string NoteProxiedNameSql() => NotePersonNameSql("npi", "npa.Login");

    /// <summary>
    /// The notes author expression: the saver's name, plus " on behalf of &lt;proxied person&gt;"
    /// when a different proxied person is set; the unknown token stands in for any name that
    /// does not resolve.
    /// </summary>
    private static string NoteAuthorOnBehalfOfSql() =>
        "CONCAT(" + "COALESCE(" + NoteSaverNameSql() + ", " + UnknownToken + "), " +
        "CASE WHEN n.ProxyId IS NULL OR n.ProxyId = na.IndId THEN NULL ELSE CONCAT(" + OnBehalfOfToken + ", " +
        "COALESCE(" + NoteProxiedNameSql() + ", " + UnknownToken + ")) END)";

    /// <summary>
    /// The notes author GROUP label: there is no stored note author FK, so groups key on the
    /// actor (ProxyId when set, else the saving account's person) and label from that join
    /// path.
    /// </summary>
    private static string NoteAuthorGroupLabelSql() =>
        "CASE WHEN n.ProxyId IS NOT NULL THEN " + NoteProxiedNameSql() + " ELSE " + NoteSaverNameSql() + " END";

    /// <summary>
    /// Resolves a binding root (<c>QuerySecurityRoot</c>) to the filtered-list derived table
    /// the query wraps — the single root-to-predicate mapping the executor uses.
    /// </summary>
    public static string RootBindingSql(QuerySecurityRoot root) => root switch
    {
        QuerySecurityRoot.Achievements => "(SELECT DISTINCT AchId FROM FilteredList) q",
        QuerySecurityRoot.Individuals => "(SELECT DISTINCT IndId FROM IndToIndHierarchyFiltered) q",
        _ => throw new ArgumentOutOfRangeException(nameof(root))
    };

    /// <summary>Case-insensitive entry lookup by entity name — how callers resolve a validated query to its vocabulary.</summary>
    public static QueryEntityEntry Get(string entity) =>
        Entries.FirstOrDefault(e => string.Equals(e.Entity, entity, StringComparison.OrdinalIgnoreCase));

    /// <summary>Display substitution for the text output: the tokens stay portable in the SQL, humans see words.</summary>
    public static readonly IReadOnlyDictionary<string, string> TextTokens =
        new Dictionary<string, string>(StringComparer.Ordinal)
        {
            [OnBehalfOfToken] = " on behalf of ",
            [UnknownToken] = "Unknown",
            [DefaultNoteTypeRefToken] = "nch"
        };

    // --- notes ---

    /// <summary>
    /// The notes entry: a note is visible when a linked achievement is in the filtered list.
    /// Owner, type, achievement and achievement status are reachable through single-valued
    /// joins.
    /// </summary>
    public static readonly QueryEntityEntry Notes = new(
        "notes",
        new[]
        {
            new QueryJoinPath(QuerySecurityRoot.Achievements, "JOIN CORAchToNote a2n ON a2n.AchId = q.AchId JOIN CORNote n ON n.Id = a2n.NoteId LEFT JOIN REFType nt ON nt.Id = " + NoteTypeIdSql + " JOIN CORAch ach ON ach.Id = a2n.AchId JOIN REFStatus achs ON achs.Id = ach.StatusId LEFT JOIN CORAccount na ON na.Id = n.ModifiedBy LEFT JOIN CORInd nai ON nai.Id = na.IndId LEFT JOIN CORInd npi ON npi.Id = n.ProxyId LEFT JOIN CORAccount npa ON npa.IndId = npi.Id " + OwnerJoinSql,
                "Mirrors NotesList.Select.sql: note visible when a linked achievement is in ListQuery. Parity-diff target.")
        },
        "n",
        new QueryDimension[]
        {
            new("modified", QueryDimensionKind.Time, "n.ModifiedAt"),
            new("created", QueryDimensionKind.Time, "n.CreatedAt"),
            // Groups key on the actor — ProxyId when set, else the saving account's person.
            new("author", QueryDimensionKind.Author, "n.ModifiedBy", true, NoteAuthorGroupLabelSql(), "n.ProxyId", "COALESCE(n.ProxyId, na.IndId)"),
            new("type", QueryDimensionKind.Type, NoteTypeIdSql, true, "nt.Title"),
            new("achievement", QueryDimensionKind.Record, "a2n.AchId", true, "ach.Title"),
            new("owner", QueryDimensionKind.Individual, "owner.Id", true, PersonLabelSql("owner")),
            new("status", QueryDimensionKind.Status, "ach.StatusId", true, "achs.Title"),
            new("range", QueryDimensionKind.Range, string.Empty, false),
        },
        new QueryField[]
        {
            new("id", "n.Id"),
            new("title", "n.Title"),
            new("description", "n.[Description]"),
            new("typeTitle", "nt.Title"),
            new("modifiedAt", "n.ModifiedAt"),
            new("author", NoteAuthorOnBehalfOfSql()),
            new("achievementId", "a2n.AchId"),
            new("achievementTitle", "ach.Title")
        },
        Array.Empty<QueryMeasureExpr>());

    // --- attachments (two security roots in ONE entity) ---

    /// <summary>
    /// The attachments entry: files attached to accessible achievements, to notes of accessible
    /// achievements, and to accessible individuals.
    /// </summary>
    public static readonly QueryEntityEntry Attachments = new(
        "attachments",
        new[]
        {
            new QueryJoinPath(
                QuerySecurityRoot.Achievements,
                "JOIN CORAchToAttachment a2f ON a2f.AchId = q.AchId JOIN CORAttachment f ON f.Id = a2f.AttachmentId " + OwnerJoinSql,
                "Files attached directly to accessible achievements."),
            new QueryJoinPath(
                QuerySecurityRoot.Achievements,
                "JOIN CORAchToNote a2n ON a2n.AchId = q.AchId JOIN CORNoteToAttachment n2f ON n2f.NoteId = a2n.NoteId JOIN CORAttachment f ON f.Id = n2f.AttachmentId " + OwnerJoinSql,
                "Files attached to notes of accessible achievements (note visibility derives from the achievement, per the notes entry)."),
            new QueryJoinPath(
                QuerySecurityRoot.Individuals,
                "JOIN CORIndToAttachment i2f ON i2f.IndId = q.IndId JOIN CORAttachment f ON f.Id = i2f.AttachmentId LEFT JOIN CORInd owner ON owner.Id = q.IndId",
                "Files attached to accessible individuals — the second security root in one entity.")
        },
        "f",
        new QueryDimension[]
        {
            new("created", QueryDimensionKind.Time, "f.CreatedAt"),
            new("modified", QueryDimensionKind.Time, "f.ModifiedAt"),
            new("author", QueryDimensionKind.Author, "f.CreatedBy", true),
            new("owner", QueryDimensionKind.Individual, "owner.Id", true, PersonLabelSql("owner"))
        },
        new QueryField[]
        {
            new("id", "f.Id"),
            new("title", "f.Title"),
            new("fileName", "f.Link"),
            new("mimeType", "f.MimeType"),
            new("createdAt", "f.CreatedAt")
        },
        Array.Empty<QueryMeasureExpr>());

    // --- achievements (root-is-itself) ---

    /// <summary>
    /// Owner + organization + department: owner is the RoleId 3 link, organization and
    /// department derive from the owner's memberships.
    /// </summary>
    public static readonly QueryEntityEntry Achievements = new(
        "achievements",
        new[]
        {
            new QueryJoinPath(
                QuerySecurityRoot.Achievements,
                "JOIN CORAch a ON a.Id = q.AchId JOIN REFStatus s ON s.Id = a.StatusId JOIN REFType ty ON ty.Id = a.TypeId " + OwnerJoinSql + " " + OwnerUnitJoinSql,
                "Root-is-itself. Organization and department derive from owner (RoleId 3) membership; a multi-owner achievement counts once per owner unit — documented grouping semantics.")
        },
        "a",
        new QueryDimension[]
        {
            new("created", QueryDimensionKind.Time, "a.CreatedAt"),
            new("endDate", QueryDimensionKind.Time, "a.EndDate"),
            new("status", QueryDimensionKind.Status, "a.StatusId", true, "s.Title"),
            new("type", QueryDimensionKind.Type, "a.TypeId", true, "ty.Title"),
            new("workspace", QueryDimensionKind.Workspace, "a.WorkspaceId", true),
            new("range", QueryDimensionKind.Range, string.Empty, false),
            new("owner", QueryDimensionKind.Individual, "owner.Id", true, PersonLabelSql("owner")),
            new("organization", QueryDimensionKind.Org, "org.Id", true, "org.Title"),
            new("department", QueryDimensionKind.Org, "dep.Id", true, "dep.Title"),
            new("forceLevel", QueryDimensionKind.Level, "a.Level", true),
            // Presence flags, so "achievements WITH notes" and the like can be asked.
            new("hasNotes", QueryDimensionKind.Link, "EXISTS (SELECT 1 FROM CORAchToNote x WHERE x.AchId = q.AchId)"),
            new("hasAlert", QueryDimensionKind.Link, "EXISTS (SELECT 1 FROM CORAchToSuggestion x JOIN REFSuggestion r ON r.Id = x.SuggestionId WHERE x.AchId = q.AchId AND r.Active = 1)"),
            new("hasIndicators", QueryDimensionKind.Link, "EXISTS (SELECT 1 FROM CORAchToAchIndicator x WHERE x.AchId = q.AchId)"),
            new("hasOverdueIndicators", QueryDimensionKind.Link, "(s.[Open] = 1 AND EXISTS (SELECT 1 FROM CORAchToAchIndicator x JOIN AchIndicator xi ON xi.Id = x.IndicatorId JOIN REFStatus xs ON xs.Id = xi.StatusId WHERE x.AchId = q.AchId AND xs.[Open] = 1 AND xi.DueDate < " + TodaySql + "))")
        },
        new QueryField[]
        {
            new("id", "a.Id"),
            new("title", "a.Title"),
            new("status", "s.Title"),
            new("type", "ty.Title"),
            new("endDate", "a.EndDate"),
            new("complete", "a.Complete"),
            new("organization", "org.Title"),
            new("department", "dep.Title"),
            new("owners", OwnersListSql(), Json: true),
            new("forceLevel", "a.Level")
        },
        new[]
        {
            new QueryMeasureExpr("daysToEndDate", "DATEDIFF(day, a.CreatedAt, a.EndDate)", "Creation to the outcome's end date — the business duration measure and the default for duration/closure questions: Attain is not task management, so the administrative close can trail the achieved outcome by about a week; the end date is the meaningful business tie. NULL EndDate rows fall out of the aggregate."),
            new QueryMeasureExpr("daysToClosure", "DATEDIFF(day, a.CreatedAt, cl.ClosedAt)", "Creation to the first recorded transition into a closed (non-open) status — the administrative closing lag, for audit-style questions about when records actually get closed in the system. Closed = REFStatus.[Open] = 0 (no hardcoded status list). NULL for never-closed rows, which the aggregate then ignores — the result covers closed records only.", "OUTER APPLY (SELECT MIN(h.ModifiedAt) AS ClosedAt FROM CORAch_History h JOIN REFStatus hs ON hs.Id = h.StatusId WHERE h.Id = a.Id AND hs.[Open] = 0) cl")
        });

    // --- individuals ---

    /// <summary>
    /// Member-root joins: the root is each individual. Organization and department come from
    /// the individual's memberships; manager joins CORIndToInd, so a person with several
    /// managers contributes once per manager.
    /// </summary>
    public static readonly QueryEntityEntry Individuals = new(
        "individuals",
        new[]
        {
            new QueryJoinPath(
                QuerySecurityRoot.Individuals,
                "JOIN CORInd i ON i.Id = q.IndId JOIN REFStatus st ON st.Id = i.StatusId LEFT JOIN CORIndToOrg i2o ON i2o.IndId = q.IndId LEFT JOIN COROrg org ON org.Id = i2o.OrgId LEFT JOIN CORIndToDepartment i2d ON i2d.IndId = q.IndId LEFT JOIN CORDepartment dep ON dep.Id = i2d.DepartmentId LEFT JOIN CORIndToInd m2i ON m2i.ChildId = q.IndId LEFT JOIN CORInd mgr ON mgr.Id = m2i.ParentId",
                "IndList root; organization via COROrg membership and department via CORDepartment membership (two separate unit tables); manager via the explicit CORIndToInd link (a person with several managers contributes once per manager).")
        },
        "i",
        new QueryDimension[]
        {
            new("created", QueryDimensionKind.Time, "i.CreatedAt"),
            new("status", QueryDimensionKind.Status, "i.StatusId", true, "st.Title"),
            new("organization", QueryDimensionKind.Org, "org.Id", true, "org.Title"),
            new("department", QueryDimensionKind.Org, "dep.Id", true, "dep.Title"),
            new("manager", QueryDimensionKind.Individual, "mgr.Id", true, PersonLabelSql("mgr"))
        },
        new QueryField[]
        {
            new("id", "i.Id"),
            new("firstName", "i.FirstName"),
            new("lastName", "i.LastName"),
            new("status", "st.Title"),
            new("organization", "org.Title"),
            new("department", "dep.Title"),
            new("managers", ManagersListSql(), Json: true)
        },
        Array.Empty<QueryMeasureExpr>());

    // --- indicators ---

    /// <summary>
    /// The achievement indicators entry: indicators visible when linked to an achievement in
    /// FilteredList, with owner, organization and department derived from that achievement
    /// exactly as the achievements entry derives them. The indicator's status resolves against
    /// the <see cref="IndicatorStatusSubject"/> catalogue.
    /// </summary>
    public static readonly QueryEntityEntry Indicators = new(
        "indicators",
        new[]
        {
            new QueryJoinPath(
                QuerySecurityRoot.Achievements,
                "JOIN CORAchToAchIndicator a2i ON a2i.AchId = q.AchId JOIN AchIndicator inc ON inc.Id = a2i.IndicatorId JOIN REFStatus ist ON ist.Id = inc.StatusId JOIN CORAch ach ON ach.Id = a2i.AchId JOIN REFStatus achs ON achs.Id = ach.StatusId " + OwnerJoinSql + " " + OwnerUnitJoinSql,
                "An indicator is visible when an achievement it is linked to is in FilteredList. Owner, organization and department are the achievement's, with the achievements entry's grouping semantics.")
        },
        "inc",
        new QueryDimension[]
        {
            new("dueDate", QueryDimensionKind.Time, "inc.DueDate"),
            new("created", QueryDimensionKind.Time, "inc.CreatedAt"),
            new("status", QueryDimensionKind.Status, "inc.StatusId", true, "ist.Title", null, null, IndicatorStatusSubject),
            new("achievementStatus", QueryDimensionKind.Status, "ach.StatusId", true, "achs.Title"),
            new("overdue", QueryDimensionKind.Link, IndicatorOverdueSql),
            new("achievement", QueryDimensionKind.Record, "a2i.AchId", true, "ach.Title"),
            new("owner", QueryDimensionKind.Individual, "owner.Id", true, PersonLabelSql("owner")),
            new("organization", QueryDimensionKind.Org, "org.Id", true, "org.Title"),
            new("department", QueryDimensionKind.Org, "dep.Id", true, "dep.Title"),
            new("workspace", QueryDimensionKind.Workspace, "ach.WorkspaceId", true),
            new("range", QueryDimensionKind.Range, string.Empty, false)
        },
        new QueryField[]
        {
            new("id", "inc.Id"),
            new("title", "inc.Title"),
            new("dueDate", "inc.DueDate"),
            new("status", "ist.Title"),
            new("overdue", "CASE WHEN " + IndicatorOverdueSql + " THEN 1 ELSE 0 END"),
            new("achievementId", "a2i.AchId"),
            new("achievementTitle", "ach.Title"),
            new("achievementStatus", "achs.Title"),
            new("noteCount", "(SELECT COUNT(*) FROM AchIndicatorToNote x WHERE x.IndicatorId = inc.Id)")
        },
        new[]
        {
            new QueryMeasureExpr("daysToDueDate", "DATEDIFF(day, " + TodaySql + ", inc.DueDate)", "Today to the due date, signed: negative once the due date has passed. The due date is never NULL, so every row counts."),
            new QueryMeasureExpr("daysOverdue", "CASE WHEN " + IndicatorOverdueSql + " THEN DATEDIFF(day, inc.DueDate, " + TodaySql + ") END", "Days past the due date of an overdue indicator; NULL otherwise, so the aggregate covers overdue indicators only.")
        },
        ListingAscending: true);

    /// <summary>
    /// Every query entry, in registration order — the one enumeration callers consult to
    /// resolve an entity name.
    /// </summary>
    public static readonly IReadOnlyList<QueryEntityEntry> Entries = new[]
    {
        Notes, Attachments, Achievements, Individuals, Indicators
    };
}
