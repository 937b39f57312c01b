/*
 * Builds the fixed SQL vocabulary for an analytical query over four entities: notes, attachments,
 * achievements and individuals. Each entity entry holds join paths that start from a derived table
 * aliased q, which RootBindingSql produces for the path's security root. Its dimensions, fields
 * and measures refer only to aliases those joins introduce. Helper methods compose reusable SQL
 * for person labels and note authors, and they leave brace tokens in the text that TextTokens maps
 * to English words. Get resolves an entity name against Entries, which must stay declared after
 * the four entry fields because static initializers run in textual order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Attain.Module.AI.Core.Query
{
    /// <summary>
    /// The closed v1 vocabulary of the general analytical query.
    /// Each entity entry maps onto the widened <c>ListQuery</c> security CTE already
    /// produced by the Attain.Storage <c>SecurityContext</c> decoration — one entity,
    /// one security root. The coordinator composes the security-wrapped SQL from
    /// these fragments, so authorization is structural, not a prompt instruction.
    /// </summary>
    public static class QueryRegistry
    {
        /// <summary>Placeholder for the localized "on behalf of" connector; the caller
        /// substitutes it, so the composed SQL never owns the prose itself.</summary>
        public const string OnBehalfOfToken = "{onBehalfOf}";

        /// <summary>Placeholder for a missing name (localized "Unknown").</summary>
        public const string UnknownToken = "{unknown}";

        /// <summary>
        /// English text for the placeholder tokens above.
        /// </summary>
        public static readonly IReadOnlyDictionary<string, string> TextTokens = new Dictionary<string, string>
        {
            [OnBehalfOfToken] = " on behalf of ",
            [UnknownToken]    = "Unknown"
        };

        /// <summary>
        /// The OWNER join passage (RoleId = 3, the "OWN" participant).
        /// </summary>
        public const string OwnerJoinSql =
            "LEFT JOIN CORAchToInd own ON own.AchId = q.AchId AND own.RoleId = 3 " +
            "LEFT JOIN CORInd owner ON owner.Id = own.IndId";

        /// <summary>
        /// Person display label: the preferred name when present, else the first name,
        /// followed by the last name.
        /// </summary>
        public static string PersonLabelSql(string alias)
        {
            // The label is built by string concatenation, so alias must be an alias the
            // surrounding join path defines, such as owner or mgr. LEN of NULL is NULL and LEN of
            // an empty string is 0, so both fall through to FirstName. For example, PreferredName
            // "Jo" with LastName "Lee" gives "Jo Lee", and an empty PreferredName with FirstName
            // "Joanne" gives "Joanne Lee". Because SQL Server's + yields NULL when any operand is
            // NULL under default settings, a NULL LastName makes the whole label NULL.
            return "CASE WHEN LEN(" + alias + ".PreferredName) > 0 THEN " +
                alias + ".PreferredName ELSE " + alias + ".FirstName END" +
                " + SPACE(1) + " + alias + ".LastName";
        }

        /// <summary>
        /// The separator-safe chain over a person's (PreferredName, FirstName, LastName),
        /// falling back to a login SQL expression.
        /// </summary>
        public static string NotePersonNameSql(string indAlias, string loginSql)
        {
            // The WHEN branches are tried in order, and with no ELSE the CASE yields NULL when
            // every source is blank; callers wrap it in COALESCE with UnknownToken. A
            // whitespace-only PreferredName fails the first test because trimming leaves length 0.
            // CONCAT treats NULL as empty, so FirstName NULL with LastName "Lee" passes the second
            // test and yields " Lee", which the outer trim turns into "Lee". loginSql is inserted
            // verbatim twice, so it must be a complete expression.
            return
                "CASE WHEN LEN(LTRIM(RTRIM(" + indAlias + ".PreferredName))) > 0 THEN LTRIM(RTRIM(" + indAlias + ".PreferredName)) " +
                "WHEN LEN(LTRIM(RTRIM(CONCAT(" + indAlias + ".FirstName, " + indAlias + ".LastName)))) > 0 " +
                    "THEN LTRIM(RTRIM(CONCAT(LTRIM(RTRIM(" + indAlias + ".FirstName)), SPACE(1), LTRIM(RTRIM(" + indAlias + ".LastName))))) " +
                "WHEN LEN(LTRIM(RTRIM(" + loginSql + "))) > 0 THEN LTRIM(RTRIM(" + loginSql + ")) END";
        }

        /// <summary>
        /// Depends on the aliases na and nai, which only the notes join path introduces through
        /// LEFT JOINs on n.ModifiedBy. If no account row matches, every column is NULL and the
        /// expression is NULL.
        /// </summary>
        private static string NoteSaverNameSql()
        {
            // The note's saver: the account that last modified the note, resolved
            // through its individual, else its login.
            return NotePersonNameSql("nai", "na.Login");
        }

        /// <summary>
        /// Depends on npi, joined on n.ProxyId, and npa, joined from that person to an account.
        /// When the note has no proxy, both aliases are all NULL, so the name is NULL.
        /// </summary>
        private static string NoteProxiedNameSql()
        {
            return NotePersonNameSql("npi", "npa.Login");
        }

        /// <summary>
        /// CONCAT treats the CASE's NULL as an empty string, so a note without a proxy, or one
        /// whose ProxyId equals the saver's IndId, yields the saver's name alone. For example,
        /// saver "Ann Lee" saving for "Bo Kim" yields "Ann Lee{onBehalfOf}Bo Kim", which TextTokens
        /// renders as "Ann Lee on behalf of Bo Kim".
        /// </summary>
        private static string NoteAuthorOnBehalfOfSql()
        {
            // Always emits the (localized) connector when a proxy differs, with the
            // name or the "unknown" token.
            return
                "CONCAT(COALESCE(" + NoteSaverNameSql() + ", " + UnknownToken + "), " +
                "CASE WHEN n.ProxyId IS NULL OR n.ProxyId = na.IndId THEN NULL ELSE " +
                "CONCAT(" + OnBehalfOfToken + ", COALESCE(" + NoteProxiedNameSql() + ", " + UnknownToken + ")) END)";
        }

        /// <summary>
        /// Unlike the author field, this test checks only whether ProxyId is set and does not
        /// compare it with the saver, so it matches the group key COALESCE(n.ProxyId, na.IndId) and
        /// the label names the same person the key identifies. A proxy that is set but whose person
        /// does not resolve gives a NULL label.
        /// </summary>
        private static string NoteAuthorGroupLabelSql()
        {
            // The acting person: the proxied name when a proxy is set, else the saver
            // name.
            return "CASE WHEN n.ProxyId IS NOT NULL THEN " + NoteProxiedNameSql() + " ELSE " + NoteSaverNameSql() + " END";
        }

        /// <summary>
        /// The only thing that differs between the two security roots:
        /// the shape of the authorized subquery.
        /// </summary>
        public static string RootBindingSql(QuerySecurityRoot root)
        {
            // Each case yields a derived table aliased q with a single id column. Join paths bind
            // to that column as q.AchId or q.IndId, so a path must use the column of the root it
            // declares.
            switch (root)
            {
                case QuerySecurityRoot.Achievements:
                    // DISTINCT collapses repeated AchId rows from ListQuery, so each visible
                    // achievement enters the joins once, and any multiplication comes only from
                    // the entity's own joins.
                    return "(SELECT DISTINCT AchId FROM ListQuery) q";
                case QuerySecurityRoot.Individuals:
                    // IndToIndHierarchyFiltered must expose IndId, and DISTINCT likewise keeps one
                    // q row per visible individual.
                    return "(SELECT DISTINCT IndId FROM IndToIndHierarchyFiltered) q";
                default:
                    // Any value outside the two named members, such as an integer cast to the
                    // enum, throws here instead of producing a query without a root subquery.
                    throw new ArgumentOutOfRangeException(nameof(root));
            }
        }

        /// <summary>
        /// The path is driven by CORAchToNote, so a note linked to two visible achievements appears
        /// once per link, and OwnerJoinSql adds one row per owner of that achievement. REFType is
        /// an inner join on n.TypeId, so only notes whose type id matches a REFType row take part.
        /// The range dimension carries an empty column, so its meaning comes from its kind alone.
        /// </summary>
        public static readonly QueryEntityEntry Notes = new QueryEntityEntry(
            Entity: "notes",
            Joins: new List<QueryJoinPath>
            {
                new QueryJoinPath(
                    Root: QuerySecurityRoot.Achievements,
                    Sql:
                        "JOIN CORAchToNote a2n ON a2n.AchId = q.AchId " +
                        "JOIN CORNote n ON n.Id = a2n.NoteId " +
                        "JOIN REFType nt ON nt.Id = n.TypeId " +
                        "JOIN CORAch ach ON ach.Id = a2n.AchId " +
                        "JOIN REFStatus achs ON achs.Id = ach.StatusId " +
                        // The note's author account and its individual.
                        "LEFT JOIN CORAccount na ON na.Id = n.ModifiedBy " +
                        "LEFT JOIN CORInd nai ON nai.Id = na.IndId " +
                        // The note's proxy, when set, and the proxied person's account.
                        "LEFT JOIN CORInd npi ON npi.Id = n.ProxyId " +
                        "LEFT JOIN CORAccount npa ON npa.IndId = npi.Id " +
                        OwnerJoinSql,
                    Purpose:
                        "Mirrors NotesList.Select.sql: note visible when a linked " +
                        "achievement is in ListQuery. Parity-diff target.")
            },
            DefaultAlias: "n",
            Dimensions: new List<QueryDimension>
            {
                new QueryDimension("modified", QueryDimensionKind.Time, "n.ModifiedAt"),
                new QueryDimension("created", QueryDimensionKind.Time, "n.CreatedAt"),
                new QueryDimension("author", QueryDimensionKind.Author, "n.ModifiedBy",
                    IsGroup: true, GroupLabelSql: NoteAuthorGroupLabelSql(),
                    // The PERSON grouping is proxy-aware (a proxied save groups under
                    // the proxied person) while the PROVENANCE sentence summarizes
                    // the account-level author — group identity and sentence scope
                    // are deliberately different expressions.
                    GroupIdSql: "COALESCE(n.ProxyId, na.IndId)",
                    AccountIdSql: "n.ModifiedBy"),
                new QueryDimension("type", QueryDimensionKind.Type, "n.TypeId",
                    IsGroup: true, GroupLabelSql: "nt.Title"),
                new QueryDimension("achievement", QueryDimensionKind.Record, "a2n.AchId",
                    IsGroup: true, GroupLabelSql: "ach.Title"),
                new QueryDimension("owner", QueryDimensionKind.Individual, "owner.Id",
                    IsGroup: true, GroupLabelSql: PersonLabelSql("owner")),
                new QueryDimension("status", QueryDimensionKind.Status, "ach.StatusId",
                    IsGroup: true, GroupLabelSql: "achs.Title"),
                new QueryDimension("range", QueryDimensionKind.Range, string.Empty)
            },
            Fields: new List<QueryField>
            {
                new QueryField("id", "n.Id"),
                new QueryField("title", "n.Title"),
                new QueryField("description", "n.[Description]"),
                new QueryField("typeTitle", "nt.Title"),
                new QueryField("modifiedAt", "n.ModifiedAt"),
                // Carries the connector when the note's proxy differs from the saver;
                // the unknown token stands in for a missing name.
                new QueryField("author", NoteAuthorOnBehalfOfSql()),
                new QueryField("achievementId", "a2n.AchId"),
                new QueryField("achievementTitle", "ach.Title")
            },
            MeasureExprs: Array.Empty<QueryMeasureExpr>());

        /// <summary>
        /// There are three join paths, two from the achievements root and one from the individuals
        /// root, and every path aliases the file as f, so the same dimensions and fields apply to
        /// each. A file linked directly to an achievement and also through one of its notes can
        /// appear on both paths. The author dimension has no label SQL, so it groups by the raw
        /// CreatedBy value.
        /// </summary>
        public static readonly QueryEntityEntry Attachments = new QueryEntityEntry(
            Entity: "attachments",
            Joins: new List<QueryJoinPath>
            {
                new QueryJoinPath(
                    Root: QuerySecurityRoot.Achievements,
                    Sql:
                        "JOIN CORAchToAttachment a2f ON a2f.AchId = q.AchId " +
                        "JOIN CORAttachment f ON f.Id = a2f.AttachmentId " +
                        OwnerJoinSql,
                    Purpose: "Files attached directly to accessible achievements."),
                new QueryJoinPath(
                    Root: QuerySecurityRoot.Achievements,
                    Sql:
                        "JOIN CORAchToNote a2n ON a2n.AchId = q.AchId " +
                        "JOIN CORNoteToAttachment n2f ON n2f.NoteId = a2n.NoteId " +
                        "JOIN CORAttachment f ON f.Id = n2f.AttachmentId " +
                        OwnerJoinSql,
                    Purpose:
                        "Files attached to notes of accessible achievements (note " +
                        "visibility derives from the achievement, per the notes entry)."),
                new QueryJoinPath(
                    Root: QuerySecurityRoot.Individuals,
                    Sql:
                        "JOIN CORIndToAttachment i2f ON i2f.IndId = q.IndId " +
                        "JOIN CORAttachment f ON f.Id = i2f.AttachmentId " +
                        // owner aliases the security root itself for this entity, so
                        // the owner dimension maps onto the row (grouping by owner =
                        // grouping by the attachment's own individual).
                        "LEFT JOIN CORInd owner ON owner.Id = q.IndId",
                    Purpose:
                        "Files attached to accessible individuals — the second " +
                        "security root in one entity.")
            },
            DefaultAlias: "f",
            Dimensions: new List<QueryDimension>
            {
                new QueryDimension("created", QueryDimensionKind.Time, "f.CreatedAt"),
                new QueryDimension("modified", QueryDimensionKind.Time, "f.ModifiedAt"),
                // Attachment-level author, proxy-unaware.
                new QueryDimension("author", QueryDimensionKind.Author, "f.CreatedBy",
                    IsGroup: true),
                new QueryDimension("owner", QueryDimensionKind.Individual, "owner.Id",
                    IsGroup: true, GroupLabelSql: PersonLabelSql("owner"))
            },
            Fields: new List<QueryField>
            {
                new QueryField("id", "f.Id"),
                new QueryField("title", "f.Title"),
                new QueryField("fileName", "f.Link"),
                new QueryField("mimeType", "f.MimeType"),
                new QueryField("createdAt", "f.CreatedAt")
            },
            MeasureExprs: Array.Empty<QueryMeasureExpr>());

        /// <summary>
        /// The entity is its own root, so q.AchId and a.Id coincide, and the hasNotes test can
        /// correlate on q.AchId. Rows multiply by owners and then by each owner's organization and
        /// department memberships. For example, two owners, each with one organization and two
        /// departments, yield four rows for one achievement. The daysToClosure measure depends on
        /// the OUTER APPLY aliased cl being added to the query.
        /// </summary>
        public static readonly QueryEntityEntry Achievements = new QueryEntityEntry(
            Entity: "achievements",
            Joins: new List<QueryJoinPath>
            {
                new QueryJoinPath(
                    Root: QuerySecurityRoot.Achievements,
                    Sql:
                        "JOIN CORAch a ON a.Id = q.AchId " +
                        "JOIN REFStatus s ON s.Id = a.StatusId " +
                        "JOIN REFType ty ON ty.Id = a.TypeId " +
                        OwnerJoinSql + " " +
                        // organization/department derive through the OWNER relationship:
                        // a multi-owner achievement therefore contributes once per
                        // organization its owners belong to — documented grouping
                        // behavior, not a join bug.
                        "LEFT JOIN CORIndToOrg i2o ON i2o.IndId = own.IndId " +
                        "LEFT JOIN COROrg org ON org.Id = i2o.OrgId " +
                        "LEFT JOIN CORIndToDepartment i2d ON i2d.IndId = own.IndId " +
                        "LEFT JOIN CORDepartment dep ON dep.Id = i2d.DepartmentId",
                    Purpose: "Root-is-itself. Organization and department derive from owner (RoleId 3) membership; a multi-owner achievement counts once per owner unit — documented grouping semantics.")
            },
            DefaultAlias: "a",
            Dimensions: new List<QueryDimension>
            {
                new QueryDimension("created", QueryDimensionKind.Time, "a.CreatedAt"),
                new QueryDimension("endDate", QueryDimensionKind.Time, "a.EndDate"),
                new QueryDimension("status", QueryDimensionKind.Status, "a.StatusId",
                    IsGroup: true, GroupLabelSql: "s.Title"),
                new QueryDimension("type", QueryDimensionKind.Type, "a.TypeId",
                    IsGroup: true, GroupLabelSql: "ty.Title"),
                new QueryDimension("workspace", QueryDimensionKind.Workspace, "a.WorkspaceId",
                    IsGroup: true),
                new QueryDimension("range", QueryDimensionKind.Range, string.Empty),
                new QueryDimension("owner", QueryDimensionKind.Individual, "owner.Id",
                    IsGroup: true, GroupLabelSql: PersonLabelSql("owner")),
                new QueryDimension("organization", QueryDimensionKind.Org, "org.Id",
                    IsGroup: true, GroupLabelSql: "org.Title"),
                new QueryDimension("department", QueryDimensionKind.Org, "dep.Id",
                    IsGroup: true, GroupLabelSql: "dep.Title"),
                new QueryDimension("forceLevel", QueryDimensionKind.Level, "a.Level",
                    IsGroup: true),
                new QueryDimension("hasNotes", QueryDimensionKind.Link,
                    "EXISTS (SELECT 1 FROM CORAchToNote x WHERE x.AchId = q.AchId)")
            },
            Fields: new List<QueryField>
            {
                new QueryField("id", "a.Id"),
                new QueryField("title", "a.Title"),
                new QueryField("status", "s.Title"),
                new QueryField("type", "ty.Title"),
                new QueryField("endDate", "a.EndDate"),
                new QueryField("complete", "a.Complete"),
                new QueryField("organization", "org.Title"),
                new QueryField("department", "dep.Title"),
                new QueryField("owner", PersonLabelSql("owner")),
                new QueryField("ownerId", "owner.Id"),
                new QueryField("forceLevel", "a.Level")
            },
            MeasureExprs: new List<QueryMeasureExpr>
            {
                new QueryMeasureExpr("daysToEndDate",
                    "DATEDIFF(day, a.CreatedAt, a.EndDate)",
                    "Creation to the outcome's end date — the business duration measure " +
                    "and the default for duration/closure questions: Attain is not task " +
                    "management, so the administrative close can trail the achieved " +
                    "outcome by about a week; the end date is the meaningful business tie. " +
                    "NULL EndDate rows fall out of the aggregate.",
                    Outer: null),
                new QueryMeasureExpr("daysToClosure",
                    "DATEDIFF(day, a.CreatedAt, cl.ClosedAt)",
                    "Creation to the first recorded transition into a closed (non-open) " +
                    "status — the administrative closing lag, for audit-style questions " +
                    "about when records actually get closed in the system. Closed = " +
                    "REFStatus.[Open] = 0 (no hardcoded status list). NULL for " +
                    "never-closed rows, which the aggregate then ignores — the result " +
                    "covers closed records only.",
                    Outer:
                        "OUTER APPLY (SELECT MIN(h.ModifiedAt) AS ClosedAt " +
                        "FROM CORAch_History h JOIN REFStatus hs ON hs.Id = h.StatusId " +
                        "WHERE h.Id = a.Id AND hs.[Open] = 0) cl")
            });

        /// <summary>
        /// Every unit and manager join is a LEFT JOIN, so individuals with no organization,
        /// department or manager stay in the result with NULL group keys. Organization, department
        /// and manager links multiply independently. For example, a person with two organizations,
        /// three departments and one manager yields 2 × 3 × 1 = 6 rows.
        /// </summary>
        public static readonly QueryEntityEntry Individuals = new QueryEntityEntry(
            Entity: "individuals",
            Joins: new List<QueryJoinPath>
            {
                new QueryJoinPath(
                    Root: QuerySecurityRoot.Individuals,
                    Sql:
                        "JOIN CORInd i ON i.Id = q.IndId " +
                        "JOIN REFStatus st ON st.Id = i.StatusId " +
                        "LEFT JOIN CORIndToOrg i2o ON i2o.IndId = q.IndId " +
                        "LEFT JOIN COROrg org ON org.Id = i2o.OrgId " +
                        "LEFT JOIN CORIndToDepartment i2d ON i2d.IndId = q.IndId " +
                        "LEFT JOIN CORDepartment dep ON dep.Id = i2d.DepartmentId " +
                        "LEFT JOIN CORIndToInd m2i ON m2i.ChildId = q.IndId " +
                        "LEFT JOIN CORInd mgr ON mgr.Id = m2i.ParentId",
                    Purpose:
                        "IndList root; organization via COROrg membership and " +
                        "department via CORDepartment membership (two separate unit " +
                        "tables); manager via the explicit CORIndToInd link (a " +
                        "person with several managers contributes once per manager).")
            },
            DefaultAlias: "i",
            Dimensions: new List<QueryDimension>
            {
                new QueryDimension("created", QueryDimensionKind.Time, "i.CreatedAt"),
                new QueryDimension("status", QueryDimensionKind.Status, "i.StatusId", IsGroup: true, GroupLabelSql: "st.Title"),
                // Group identity is the id, the label a join to its title.
                new QueryDimension("organization", QueryDimensionKind.Org, "org.Id",
                    IsGroup: true, GroupLabelSql: "org.Title"),
                new QueryDimension("department", QueryDimensionKind.Org, "dep.Id",
                    IsGroup: true, GroupLabelSql: "dep.Title"),
                new QueryDimension("manager", QueryDimensionKind.Individual, "mgr.Id",
                    IsGroup: true, GroupLabelSql: PersonLabelSql("mgr"))
            },
            Fields: new List<QueryField>
            {
                new QueryField("id", "i.Id"),
                new QueryField("firstName", "i.FirstName"),
                new QueryField("lastName", "i.LastName"),
                new QueryField("status", "st.Title"),
                new QueryField("organization", "org.Title"),
                new QueryField("department", "dep.Title"),
                new QueryField("manager", PersonLabelSql("mgr")),
                new QueryField("managerId", "mgr.Id")
            },
            MeasureExprs: Array.Empty<QueryMeasureExpr>());

        /// <summary>
        /// The list order is the order Get searches. It must stay below the four entry fields,
        /// which must be initialized before this list reads them.
        /// </summary>
        public static readonly IReadOnlyList<QueryEntityEntry> Entries = new List<QueryEntityEntry>
        {
            Notes,
            Attachments,
            Achievements,
            Individuals
        };

        /// <summary>
        /// The search is linear over Entries and returns the first match. It returns null when no
        /// entry matches, including for a null name, because string.Equals of a non-null Entity
        /// with null is false.
        /// </summary>
        public static QueryEntityEntry Get(string entity)
        {
            // The ordinal ignore-case comparison means "Notes" and "NOTES" both resolve to the
            // notes entry without depending on the current culture.
            return Entries.FirstOrDefault(e =>
                string.Equals(e.Entity, entity, StringComparison.OrdinalIgnoreCase));
        }
    }
}
