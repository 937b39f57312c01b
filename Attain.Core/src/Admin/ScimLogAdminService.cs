/*
 * Serves one page of the user-provisioning sync log to an admin screen, filtered by outcome,
 * operation and keyword. BuildWhere turns the filter into a WHERE clause with numbered
 * placeholders and their argument list. GetScimLogAsync runs a COUNT query and then a paged SELECT
 * over the same FROM and WHERE text. The paging values are appended to the argument list after the
 * filter arguments. A contradictory filter short-circuits to an empty page without touching the
 * database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Attain.Contract.Models;
using Attain.Contract.Models.Logging;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Storage;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Core.Admin;

[ServiceExport(typeof(IScimLogAdminService), typeof(IAdminService), DependencyScope.Scoped)]
public class ScimLogAdminService(CoreDependencies coreDependencies, AttainDbContext db) : AdminService(coreDependencies), IScimLogAdminService
{
	/// <summary>
	/// When no take is given, 25 rows are returned; NormalizePage clamps any requested take to the
	/// range 0 to 100.
	/// </summary>
	public const int DefaultTake = 25;
	public const int MaxTake = 100;

	/// <summary>
	/// These lists are the only values accepted from the filter; each log Kind is stored as
	/// operation-outcome, for example "update-error".
	/// </summary>
	public static readonly IReadOnlyList<string> Outcomes = [ "info", "warn", "error" ];
	public static readonly IReadOnlyList<string> Operations = [ "create", "update", "deactivate" ];

	/// <summary>
	/// The leading line break lets this text follow the select list directly. The LEFT JOIN keeps
	/// log rows that have no request, whose RequestUri then comes back null.
	/// </summary>
	private const string FromClause = """

		FROM [dbo].[EXTScimLog] l
		LEFT JOIN [dbo].[EXTScimRequest] r ON r.[Id] = l.[RequestId]
		""";

	private readonly AttainDbContext _db = db;

	//----------------------------------------------------------------------------------------------------

	[LogBefore("get SCIM log")]
	public async Task<PageableListModel<ScimLogItemModel>> GetScimLogAsync(PageableRequestModel<ScimLogFilterModel> request, CancellationToken cancellationToken)
	{
		(int skip, int take) = NormalizePage(request?.Skip ?? 0, request?.Take ?? DefaultTake);
		// When empty is true, no query runs and an all-zero page is returned.
		var (where, whereArgs, empty) = BuildWhere(request?.Data);
		if (empty)
		{
			return new PageableListModel<ScimLogItemModel>()
			{
				Items = [],
				Count = 0,
				CountAll = 0,
			};
		}

		List<object> args = [ .. whereArgs ];
		// SqlQueryRaw for a scalar needs the column to be named Value. The {n} placeholders become
		// SQL parameters bound from args.
		List<int> totals = await _db.Database.SqlQueryRaw<int>($"""
			SELECT COUNT(*) AS [Value]{FromClause}{where}
			""", args.ToArray()).ToListAsync(cancellationToken);
		int total = totals.FirstOrDefault();

		List<ScimLogItemModel> items = [];
		// The row query is skipped when take is 0 or skip is at or beyond the total.
		if (take > 0 && skip < total)
		{
			// Skip and take get the next placeholder numbers after the filter arguments. For
			// example, three kinds plus a keyword use {0}..{3}, so skip becomes {4} and take {5}.
			int i = args.Count;
			args.Add(skip);
			args.Add(take);
			// In this $$ string, {{{i}}} emits a literal placeholder such as "{4}". Ordering by
			// Time and then Id keeps pages stable when times are equal.
			items = await _db.Database.SqlQueryRaw<ScimLogItemModel>($$"""

				SELECT l.[Id], l.[Time], l.[Kind], l.[ErrorCode], l.[Message], l.[RequestId], r.[Uri] AS [RequestUri]{{FromClause}}{{where}}
				ORDER BY l.[Time] DESC, l.[Id] DESC
				OFFSET {{{i}}} ROWS FETCH NEXT {{{i + 1}}} ROWS ONLY
				""", args.ToArray()).ToListAsync(cancellationToken);
		}

		return new PageableListModel<ScimLogItemModel>()
		{
			Items = items,
			Count = items.Count,
			CountAll = total,
		};
	}

	/// <summary>Clamps the requested page to safe bounds: never a negative skip, and a bounded take.</summary>
	public static (int Skip, int Take) NormalizePage(int skip, int take) => (Math.Max(skip, 0), Math.Clamp(take, 0, MaxTake));

	/// <summary>
	/// Translates the filter into an SQL WHERE clause (leading line break, empty when there is nothing to filter)
	/// with positional arguments. <c>Empty</c> is set when the filter is contradictory (no allowed outcome or
	/// no allowed operation), meaning the result must be empty rather than "no filter".
	/// </summary>
	public static (string Where, IReadOnlyList<object> Args, bool Empty) BuildWhere(ScimLogFilterModel filter)
	{
		List<string> clauses = [];
		List<object> args = [];

		// A null list means "any", so the Kind clause is added only when at least one list is
		// given.
		if (filter?.Outcomes != null || filter?.Operations != null)
		{
			// Unrecognized values are dropped, and matching ignores case.
			IReadOnlyList<string> outcomes = filter.Outcomes != null ? Outcomes.Where(o => filter.Outcomes.Contains(o, StringComparer.OrdinalIgnoreCase)).ToList() : Outcomes;
			IReadOnlyList<string> operations = filter.Operations != null ? Operations.Where(o => filter.Operations.Contains(o, StringComparer.OrdinalIgnoreCase)).ToList() : Operations;
			// This takes every operation with every outcome. For example, outcomes ["error"] with
			// no operations gives create-error, update-error and deactivate-error.
			List<string> kinds = operations.SelectMany(operation => outcomes.Select(outcome => operation + "-" + outcome)).ToList();
			// An empty list given, or a list with no recognized values, yields no kinds, and the
			// page must then be empty.
			if (kinds.Count == 0)
			{
				return ("", [], true);
			}
			clauses.Add("l.[Kind] IN (" + string.Join(", ", kinds.Select((_, i) => $"{{{args.Count + i}}}")) + ")");
			args.AddRange(kinds);
		}

		string keyword = filter?.Keyword?.Trim();
		if (!string.IsNullOrEmpty(keyword))
		{
			// One argument serves both LIKE tests through the same placeholder.
			string position = $"{{{args.Count}}}";
			clauses.Add($"(l.[Message] LIKE {position} ESCAPE '\\' OR r.[Uri] LIKE {position} ESCAPE '\\')");
			args.Add("%" + EscapeLike(keyword) + "%");
		}

		return (clauses.Count == 0 ? "" : "\nWHERE " + string.Join(" AND ", clauses), args, false);
	}

	/// <summary>
	/// Backslash is escaped first so the escapes added afterwards are not doubled; "[" is escaped
	/// because SQL Server LIKE treats it as a character class.
	/// </summary>
	static string EscapeLike(string value) => value.Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_").Replace("[", "\\[");
}
