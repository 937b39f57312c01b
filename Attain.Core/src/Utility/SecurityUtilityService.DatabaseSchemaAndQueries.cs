/*
 * Builds a compact text description of the database schema and runs caller-supplied SQL against
 * two read connections. GenerateDatabaseSchema reads one row per column from INFORMATION_SCHEMA
 * through the EF context, drops tables rejected by ShouldExcludeTable, and groups the rest by
 * table. It folds the shared audit columns and the _History copies into summary sections, then
 * appends a fixed block of domain notes. ExecuteQuery and ExecuteLogsQuery pass SQL to
 * DbQueryHelper with a named connection string and format the rows with QueryResultFormatter. They
 * turn any exception into error text inside the returned QueryResultDto instead of throwing, and
 * they record elapsed time on both success and failure.
 */
using Attain.Contract.Dtos;
using Attain.Core.Contract.Utility;
using Attain.Storage;
using Microsoft.EntityFrameworkCore;
using System.Text;

namespace Attain.Core.Utility;

public partial class SecurityUtilityService : UtilityService, ISecurityUtilityService
{
    /// <summary>
    /// Produces heading-marked text in which every kept non-history table becomes one line of the
    /// form "Name:col(type...),col(...)". Two optional lists follow, naming tables that lack the
    /// standard columns or a _History twin. The text ends with static business notes that are not
    /// checked against the live schema. The result always uses "\n" line endings.
    /// </summary>
    public string GenerateDatabaseSchema()
    {
        StringBuilder output = new StringBuilder();
        output.AppendLine();
        output.AppendLine("## DATABASE SCHEMA: ");
        output.AppendLine();
        output.AppendLine("### STANDARD COLUMNS (in most tables)");
        // This header must list the same seven names as the standardColumns set below, because
        // those columns are left out of every table line on the strength of this single summary.
        output.AppendLine("CreatedAt(datetime2),CreatedBy(int),ModifiedAt(datetime2),ModifiedBy(int),ProxyId(int),Version(int),RowVersion(timestamp)");
        output.AppendLine();
        output.AppendLine("### HISTORY TABLES");
        // Only the existence of a "<table>_History" table is checked further down. The extra
        // columns named here are stated, not verified.
        output.AppendLine("Most tables have _History counterpart with base columns plus: ChangeType(int),Hidden(bit)");
        output.AppendLine();

        // Returns one row per column of each base table, so views are skipped, ordered by table
        // and then ORDINAL_POSITION so that each table's columns keep their declared order.
        // IS_PRIMARY_KEY is 1 or 0. FOREIGN_KEY is "RefTable.RefColumn" or NULL.
        var sql = @"SELECT 
    t.TABLE_NAME,
    c.COLUMN_NAME,
    c.DATA_TYPE,
    c.IS_NULLABLE,
    c.CHARACTER_MAXIMUM_LENGTH,
    CASE WHEN pk.COLUMN_NAME IS NOT NULL THEN 1 ELSE 0 END AS IS_PRIMARY_KEY,
    -- Show Referenced Table and Column for Foreign Keys, else NULL
    CASE 
        WHEN fk.COLUMN_NAME IS NOT NULL THEN fk.REFERENCED_TABLE_NAME + '.' + fk.REFERENCED_COLUMN_NAME 
        ELSE NULL 
    END AS FOREIGN_KEY
FROM INFORMATION_SCHEMA.TABLES t
INNER JOIN INFORMATION_SCHEMA.COLUMNS c
    ON t.TABLE_NAME = c.TABLE_NAME
LEFT JOIN (
    SELECT ku.TABLE_NAME, ku.COLUMN_NAME
    FROM INFORMATION_SCHEMA.TABLE_CONSTRAINTS tc
    INNER JOIN INFORMATION_SCHEMA.KEY_COLUMN_USAGE ku
        ON tc.CONSTRAINT_NAME = ku.CONSTRAINT_NAME
    WHERE tc.CONSTRAINT_TYPE = 'PRIMARY KEY'
) pk ON c.TABLE_NAME = pk.TABLE_NAME AND c.COLUMN_NAME = pk.COLUMN_NAME
LEFT JOIN (
    -- Get FK with referenced table and column
    SELECT 
        kcu.TABLE_NAME, kcu.COLUMN_NAME,
        ccu.TABLE_NAME AS REFERENCED_TABLE_NAME,
        ccu.COLUMN_NAME AS REFERENCED_COLUMN_NAME
    FROM INFORMATION_SCHEMA.TABLE_CONSTRAINTS tc
    INNER JOIN INFORMATION_SCHEMA.KEY_COLUMN_USAGE kcu
        ON tc.CONSTRAINT_NAME = kcu.CONSTRAINT_NAME
    INNER JOIN INFORMATION_SCHEMA.REFERENTIAL_CONSTRAINTS rc
        ON tc.CONSTRAINT_NAME = rc.CONSTRAINT_NAME
    INNER JOIN INFORMATION_SCHEMA.CONSTRAINT_COLUMN_USAGE ccu
        ON rc.UNIQUE_CONSTRAINT_NAME = ccu.CONSTRAINT_NAME
    WHERE tc.CONSTRAINT_TYPE = 'FOREIGN KEY'
) fk ON c.TABLE_NAME = fk.TABLE_NAME AND c.COLUMN_NAME = fk.COLUMN_NAME
WHERE t.TABLE_TYPE = 'BASE TABLE'
ORDER BY t.TABLE_NAME, c.ORDINAL_POSITION;";

        // SqlQueryRaw maps result columns to TableSchemaDto properties by name, so the SQL aliases
        // and the property names must stay identical. The whole result is loaded into memory here.
        var schemaData = Db.Database.SqlQueryRaw<TableSchemaDto>(sql).ToList();

        // A table counts as having the standard columns only when all seven are present. These
        // names are also skipped when its columns are written.
        var standardColumns = new HashSet<string> { "CreatedAt", "CreatedBy", "ModifiedAt", "ModifiedBy", "ProxyId", "Version", "RowVersion" };
        // Exclusion happens before grouping, so an excluded table appears neither as a table line
        // nor as a history counterpart.
        var groupedTables = schemaData
            .Where(t => !ShouldExcludeTable(t.TABLE_NAME))
            .GroupBy(t => t.TABLE_NAME)
            .ToList();

        // Any name ending in "_History" is treated as a history copy and is never printed as a
        // table of its own.
        var tables = groupedTables
            .Where(g => !g.Key.EndsWith("_History"))
            .OrderBy(g => g.Key)
            .ToList();

        // A set is used so that each table's "<name>_History" lookup is a direct, case-sensitive
        // match.
        var historyTables = new HashSet<string>(
            groupedTables.Where(g => g.Key.EndsWith("_History")).Select(g => g.Key)
        );

        var tablesWithNoStandardCols = new List<string>();
        var tablesWithNoHistory = new List<string>();

        output.AppendLine("### TABLES");

        foreach (var tableGroup in tables)
        {
            var tableName = tableGroup.Key;
            var columns = tableGroup.ToList();

            // Check standard columns
            if (!standardColumns.All(sc => columns.Any(c => c.COLUMN_NAME == sc)))
            {
                // For example, a table that has every audit column except RowVersion still lands
                // in this list.
                tablesWithNoStandardCols.Add(tableName);
            }

            // Check history
            var historyName = tableName + "_History";
            // For CORNote the lookup is "CORNote_History". A history table that was removed by
            // ShouldExcludeTable counts as missing.
            if (!historyTables.Contains(historyName))
            {
                tablesWithNoHistory.Add(tableName);
            }

            // Write columns
            var parts = new List<string>();
            foreach (var col in columns)
            {
                if (standardColumns.Contains(col.COLUMN_NAME)) continue;

                var sb = new StringBuilder();
                sb.Append(col.COLUMN_NAME);
                sb.Append('(');
                sb.Append(col.DATA_TYPE);
                if (col.CHARACTER_MAXIMUM_LENGTH != null)
                {
                    // The length is appended with no separator. For example, nvarchar with length
                    // 200 gives "Title(nvarchar200", and -1, which INFORMATION_SCHEMA uses for
                    // (max), gives "nvarcharMAX". Non-character types have a NULL length and add
                    // nothing.
                    sb.Append(col.CHARACTER_MAXIMUM_LENGTH == -1 ? "MAX" : col.CHARACTER_MAXIMUM_LENGTH.ToString());
                }
                if (col.IS_PRIMARY_KEY == 1)
                {
                    // Markers stay inside the parentheses, so a key column reads "Id(int,PK)".
                    sb.Append(",PK");
                }
                if (!string.IsNullOrEmpty(col.FOREIGN_KEY))
                {
                    // For example, "StatusId(int,FK->REFStatus.Id)", where the referenced table
                    // and column come from the query's FOREIGN_KEY alias.
                    sb.Append(",FK->").Append(col.FOREIGN_KEY);
                }
                sb.Append(')');

                parts.Add(sb.ToString());
            }

            // For example, "CORNote:Id(int,PK),Title(nvarchar500)". A table whose columns are all
            // standard ones prints as "Name:" with nothing after the colon.
            output.Append(tableName).Append(':').AppendLine(string.Join(",", parts));
        }

        output.AppendLine();

        if (tablesWithNoStandardCols.Any())
        {
            output.AppendLine("### TABLES WITH NO STANDARD COLUMNS").AppendLine(string.Join(",", tablesWithNoStandardCols));
        }

        if (tablesWithNoHistory.Any())
        {
            output.AppendLine("### TABLES WITH NO HISTORY").AppendLine(string.Join(",", tablesWithNoHistory));
        }

        // The blank separator is written only when at least one of the two lists above was
        // emitted.
        if (tablesWithNoStandardCols.Any() || tablesWithNoHistory.Any())
        {
            output.AppendLine();
        }

        // Everything from here on is fixed text that does not depend on the database contents.
        output.AppendLine("### BUSINESS CONTEXT");
        output.AppendLine("TABLE PREFIXES");
        output.AppendLine("COM=communication,COR=core/main,EXT=external systems,GAI=AI agent,ITG=integrations,MSG=messaging,REF=references/dictionaries,RUL=rules/events,SEC=security/roles,SYS=system");
        output.AppendLine();
        output.AppendLine("KEY TABLES");
        output.AppendLine("CORAch=achievements/goals/objectives");
        output.AppendLine("CORInd=individuals/people/employees");
        output.AppendLine("CORAccount=user accounts");
        output.AppendLine("CORNote=notes/comments");
        output.AppendLine("CORAttachment=files/hyperlinks");
        output.AppendLine("CORDepartment=organizational departments");
        output.AppendLine("COROrg=organizations");
        output.AppendLine("REFStatus=statuses for all entities");
        output.AppendLine("REFType=types/categories for entities");
        output.AppendLine("REFLicense=license types");
        output.AppendLine("REFFeature=system features");
        output.AppendLine();
        output.AppendLine("ACHIEVEMENT FIELDS");
        output.AppendLine("Title(nvarchar500)=achievement name");
        output.AppendLine("StartDate(datetime2)=when achievement starts");
        output.AppendLine("EndDate(datetime2)=when achievement should be completed");
        output.AppendLine("NextDate(datetime2)=next review/milestone date");
        output.AppendLine("Description(nvarcharMAX)=detailed description");
        output.AppendLine("StatusId(int)=current status FK->REFStatus");
        output.AppendLine("TypeId(int)=achievement type FK->REFType");
        output.AppendLine("Complete(int)=completion percentage 0-100");
        output.AppendLine("Priority(int)=priority level: 1=high,2=medium,3=low,4=very low");
        output.AppendLine("Level(int)=hierarchy depth/forced level");
        output.AppendLine("Agree(bit)=manager agreed to changes");
        output.AppendLine("AgreeCount(int)=times manager agreed");
        output.AppendLine("PendingAgreeCount(int)=changes awaiting approval");
        output.AppendLine("Approve(int)=approval status: 0=none,1=pending,2=approved,3=rejected");
        output.AppendLine("InReview(bit)=under review process");
        output.AppendLine("ReviewStatusId(int)=review status FK->REFStatus");
        output.AppendLine("Confirm(bit)=requires confirmation");
        output.AppendLine("SuggestionCount(int)=number of suggestions");
        output.AppendLine("ImageId(int)=associated image FK->AchImage");
        output.AppendLine();
        output.AppendLine("INDIVIDUAL FIELDS");
        output.AppendLine("FirstName(nvarchar100)=first name");
        output.AppendLine("MiddleName(nvarchar100)=middle name");
        output.AppendLine("LastName(nvarchar100)=last name");
        output.AppendLine("PreferredName(nvarchar200)=preferred/display name");
        output.AppendLine("Prefix(nvarchar20)=title prefix (Dr,Prof,etc)");
        output.AppendLine("Suffix(nvarchar20)=name suffix (Jr,Sr,etc)");
        output.AppendLine("StatusId(int)=current status FK->REFStatus");
        output.AppendLine("TypeId(int)=individual type FK->REFType");
        output.AppendLine("Active status=individual can use system");
        output.AppendLine("Has CORAccount=can log in (some individuals are non-users)");
        output.AppendLine();
        output.AppendLine("ACHIEVEMENT RELATED");
        output.AppendLine("AchIndicator=key performance indicators for achievements");
        output.AppendLine("AchDeliverable=deliverables linked to achievements");
        output.AppendLine("AchTarget=target values for deliverables");
        output.AppendLine("AchApprove=field-level approvals for achievement changes");
        output.AppendLine("AchImage=images associated with achievements");
        output.AppendLine("AchQuality=quality assessments");
        output.AppendLine();
        output.AppendLine("DIRECT RELATIONSHIPS");
        output.AppendLine("CORAchToInd=links achievements to individuals (owners/contributors)");
        output.AppendLine("CORAchToAch=links achievements together (parent-child)");
        output.AppendLine("CORIndToInd=links individuals together (manager-report)");
        output.AppendLine("CORAchToNote=links notes to achievements");
        output.AppendLine("CORAchToAchIndicator=links indicators to achievements");
        output.AppendLine("CORAchToAchDeliverable=links deliverables to achievements");
        output.AppendLine("CORAchToTask=links tasks to achievements");
        output.AppendLine("CORAchToSuggestion=links suggestions to achievements");
        output.AppendLine("CORIndToInd has RoleId,LinkTypeId fields");
        output.AppendLine("CORAchToInd has RoleId,LinkTypeId,MinEffort,MaxEffort,Incentive fields");
        output.AppendLine("CORAchToInd.Role meaning: Owner - someone responsible for the achievement, Contributor - someone who contributes to the achievement, Viewer - someone who can only view the achievement.");
        output.AppendLine();
        output.AppendLine("HIERARCHY/INHERITANCE");
        output.AppendLine("CORIndToInd_Inheritance=flattened individual hierarchy (all levels)");
        output.AppendLine("CORAchToAch_Inheritance=flattened achievement hierarchy (all levels)");
        output.AppendLine("Use _Inheritance tables for multi-level hierarchy queries");
        output.AppendLine("Degree=separation distance in hierarchy");
        output.AppendLine("Direction: 1=above (manager), 2=below (report)");
        output.AppendLine();
        output.AppendLine("SYSTEM TABLES");
        output.AppendLine("SYSNotify=notifications");
        output.AppendLine("SYSLog=system logs");
        output.AppendLine("SYSUsage=usage tracking");
        output.AppendLine("SYSJob=scheduled jobs");
        output.AppendLine("SYSRule=automation rules");
        output.AppendLine("SYSEvent=event tracking");
        output.AppendLine();
        output.AppendLine("INTEGRATION TABLES");
        output.AppendLine("EXTLog=external system integration logs");
        output.AppendLine("EXTExtract=data extracts from external systems");
        output.AppendLine("EXTTransform=data transformation mappings");
        output.AppendLine("ITGAction=integration action definitions");
        output.AppendLine();
        output.AppendLine("COMMUNICATION/MESSAGING");
        output.AppendLine("COMSettingSite=site-level communication settings");
        output.AppendLine("COMSettingOrganization=org-level communication settings");
        output.AppendLine("COMSettingAccount=account-level communication settings");
        output.AppendLine("MSGTeamsChat=Microsoft Teams chat integrations");
        output.AppendLine("MSGTeamsChatMessage=Teams chat messages");
        output.AppendLine("MSGTeamsChatParticipant=Teams chat participants");
        output.AppendLine();
        output.AppendLine("AI TABLES");
        output.AppendLine("GAIChatSetting=AI chat configuration");
        output.AppendLine("GAIChatSession=AI chat sessions");
        output.AppendLine("GAIChatMessage=AI chat messages");
        output.AppendLine("GAIChatAttachment=AI chat attachments");
        output.AppendLine();
        output.AppendLine("COMMON PATTERNS");
        output.AppendLine("StatusId: FK to REFStatus, determines entity state");
        output.AppendLine("TypeId: FK to REFType, determines entity category");
        output.AppendLine("Active/Open fields: 1=active/open,0=inactive/closed");
        output.AppendLine("NULL dates: not set/not applicable");
        output.AppendLine("History.ChangeType: 1=insert,2=update,3=delete");
        output.AppendLine("History.Hidden: 1=soft deleted,0=visible");
        output.AppendLine();
        output.AppendLine("IMPORTANT NOTES");
        output.AppendLine("REFStatus.Active=status currently in use");
        output.AppendLine("REFStatus.Open=status represents open/active state (not completed)");
        output.AppendLine("CORInd without CORAccount=non-user individuals (e.g., contractors)");
        output.AppendLine("CORAccount.IsActive: 1=can login,0=deactivated");
        output.AppendLine("Achievement Complete=100 does not mean StatusId is closed");
        output.AppendLine("Use CORAchToInd to find achievement owners");
        output.AppendLine("Use CORIndToInd to find manager-report relationships");

        // AppendLine writes Environment.NewLine, so CRLF pairs are normalised to LF and the text
        // is the same on every platform.
        return output.ToString().Replace("\r\n", "\n");
    }

    /// <summary>
    /// Runs the SQL through DbQueryHelper.ExecuteReadOnlyQuery on the AttainDbReadContext
    /// connection string. Exceptions raised while querying or formatting are caught, so callers
    /// read Data and RowCount rather than catching errors.
    /// </summary>
    public QueryResultDto ExecuteQuery(string sqlQuery)
    {
        // The stopwatch starts before the helper call, so the timing includes validation,
        // execution and formatting. The finally block stops it on every path.
        var stopwatch = System.Diagnostics.Stopwatch.StartNew();
        var result = new QueryResultDto();

        try
        {
            // The connection string lookup sits inside the try block, so a failure there is
            // reported through the catch clauses like any other error.
            var queryResults = DbQueryHelper.ExecuteReadOnlyQuery(ConnectionStrings["AttainDbReadContext"], sqlQuery);

            // Format results for AI consumption
            result.Query = sqlQuery;
            // Query is set only on success. On any error it keeps the default value of a new
            // QueryResultDto.
            result.Data = QueryResultFormatter.FormatResultData(queryResults);
            result.RowCount = queryResults.Count;
        }
        catch (InvalidOperationException ex)
        {
            // Query validation failed
            result.Data = "Query validation failed:\r\n" + ex.Message;
            // InvalidOperationException and SqlException are unrelated types. The ordering mainly
            // matters because the general Exception clause must come last to catch everything
            // else.
            result.RowCount = 0;
            // Validation failures are logged as warnings without the exception object. SQL and
            // unexpected failures are logged as errors with it.
            Log.Warning("AI query validation failed: " + ex.Message);
        }
        catch (Microsoft.Data.SqlClient.SqlException sqlEx)
        {
            // SQL execution error (syntax error, invalid column, etc.)
            result.Data = "SQL error:\r\n" + sqlEx.Message;
            result.RowCount = 0;
            Log.Error(sqlEx, "AI query execution failed: " + sqlEx.Message);
        }
        catch (Exception ex)
        {
            // Unexpected error
            result.Data = "Error executing query:\r\n" + ex.Message;
            // Only one level of inner exception is added to the text.
            if (ex.InnerException != null)
            {
                result.Data += "\r\nInner exception: " + ex.InnerException.Message;
            }
            result.RowCount = 0;
            Log.Error(ex, "Unexpected error executing AI query: " + ex.Message);
        }
        finally
        {
            stopwatch.Stop();
            // ElapsedMilliseconds is truncated to whole milliseconds.
            result.ExecutionTimeMs = stopwatch.ElapsedMilliseconds;
        }

        return result;
    }

    /// <summary>
    /// Same flow and error handling as ExecuteQuery, but it goes through ExecuteReadOnlyLogsQuery
    /// and the logs connection, and only the log and error wording differ.
    /// </summary>
    public QueryResultDto ExecuteLogsQuery(string sqlQuery)
    {
        var stopwatch = System.Diagnostics.Stopwatch.StartNew();
        var result = new QueryResultDto();

        try
        {
            // When the LogsDbReadContext entry yields null, the LogsDbContext entry is used
            // instead.
            var queryResults = DbQueryHelper.ExecuteReadOnlyLogsQuery(ConnectionStrings["LogsDbReadContext"] ?? ConnectionStrings["LogsDbContext"], sqlQuery);

            // Format results for AI consumption
            result.Query = sqlQuery;
            result.Data = QueryResultFormatter.FormatResultData(queryResults);
            result.RowCount = queryResults.Count;
        }
        catch (InvalidOperationException ex)
        {
            // Query validation failed
            result.Data = "Query validation failed:\r\n" + ex.Message;
            result.RowCount = 0;
            Log.Warning("AI logs query validation failed: " + ex.Message);
        }
        catch (Microsoft.Data.SqlClient.SqlException sqlEx)
        {
            // SQL execution error (syntax error, invalid column, etc.)
            result.Data = "SQL error:\r\n" + sqlEx.Message;
            result.RowCount = 0;
            Log.Error(sqlEx, "AI logs query execution failed: " + sqlEx.Message);
        }
        catch (Exception ex)
        {
            // Unexpected error
            result.Data = "Error executing logs query:\r\n" + ex.Message;
            if (ex.InnerException != null)
            {
                result.Data += "\r\nInner exception: " + ex.InnerException.Message;
            }
            result.RowCount = 0;
            Log.Error(ex, "Unexpected error executing AI logs query: " + ex.Message);
        }
        finally
        {
            stopwatch.Stop();
            result.ExecutionTimeMs = stopwatch.ElapsedMilliseconds;
        }

        return result;
    }

    /// <summary>
    /// Called once per schema row. A table is dropped when its name starts with "_", ends with one
    /// of three security suffixes, or exactly matches a listed name. For example, "CORInd_Security"
    /// and "SYSLog" are both excluded. All comparisons are case-sensitive.
    /// </summary>
    private static bool ShouldExcludeTable(string tableName)
    {
        // Exclude tables that are system/temp/not useful for AI queries
        if (tableName.StartsWith("_")) return true;  // Temp tables
        if (tableName.EndsWith("_Security") || tableName.EndsWith("_Security_Old") || tableName.EndsWith("_SecurityHistory_Old")) return true;  // Security metadata

        // Specific tables to exclude
        var excludeList = new HashSet<string>
            {
                "REFFavorite_Old",
                "REFFavorite_History_Old",
                "REFLinkTypeClassic",
                "REFLinkTypeClassic_History",
                "REFTypeToLinkTypeClassic",
                "REFTypeToLinkTypeClassic_History",
                "IndHierarchyPrecalc",
                "SYSLog",
                "SYSUsage"
            };

        // An exact match is required, so "SYSLog_History" is not excluded by the "SYSLog" entry.
        return excludeList.Contains(tableName);
    }

    /// <summary>
    /// Row shape for the schema query. Each property name equals a column alias in that SQL so that
    /// SqlQueryRaw can bind it.
    /// </summary>
    private class TableSchemaDto
    {
        public string TABLE_NAME { get; set; }
        public string COLUMN_NAME { get; set; }
        public string DATA_TYPE { get; set; }
        public string IS_NULLABLE { get; set; }
        /// <summary>
        /// NULL for non-character types and -1 for (max) lengths.
        /// </summary>
        public int? CHARACTER_MAXIMUM_LENGTH { get; set; }
        /// <summary>
        /// Holds the CASE result, either 1 or 0.
        /// </summary>
        public int IS_PRIMARY_KEY { get; set; }
        /// <summary>
        /// Null when the column is not a foreign key, otherwise "Table.Column".
        /// </summary>
        public string FOREIGN_KEY { get; set; }
    }

    private class RelationshipDto
    {
        public string PARENT_TABLE { get; set; }
        public string PARENT_COLUMN { get; set; }
        public string REFERENCED_TABLE { get; set; }
        public string REFERENCED_COLUMN { get; set; }
    }
}
