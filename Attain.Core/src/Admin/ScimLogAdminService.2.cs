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

namespace Attain.Core.Admin
{
	[ServiceExport(typeof(IScimLogAdminService), typeof(IAdminService), DependencyScope.Scoped)]
	public class ScimLogAdminService : AdminService, IScimLogAdminService
	{
		public const int DefaultTake = 25;
		public const int MaxTake = 100;

		/// <summary>The outcomes that the Kind tag carries.</summary>
		public static readonly IReadOnlyList<string> Outcomes = new[] { "info", "warn", "error" };

		public static readonly IReadOnlyList<string> Operations = new[] { "create", "update", "deactivate" };

		private const string FromClause =
@"
FROM [dbo].[EXTScimLog] l
LEFT JOIN [dbo].[EXTScimRequest] r ON r.[Id] = l.[RequestId]";

		private readonly AttainDbContext _db;

		public ScimLogAdminService(
			CoreDependencies coreDependencies,
			AttainDbContext db)
			: base(coreDependencies)
		{
			_db = db;
		}

		[LogBefore("get SCIM log")]
		public async Task<PageableListModel<ScimLogItemModel>> GetScimLogAsync(PageableRequestModel<ScimLogFilterModel> request, CancellationToken cancellationToken)
		{
			var (skip, take) = NormalizePage(request?.Skip ?? 0, request?.Take ?? DefaultTake);

			var (whereClause, parameters, noMatch) = BuildWhere(request?.Data);
			if (noMatch)
			{
				return new PageableListModel<ScimLogItemModel>
				{
					Items = new List<ScimLogItemModel>(),
					Count = 0,
					CountAll = 0
				};
			}

			var args = parameters.ToList();
			var totalSql = "SELECT COUNT(*) AS [Value]" + FromClause + whereClause;

			var totals = await _db.Database.SqlQueryRaw<int>(totalSql, args.ToArray()).ToListAsync(cancellationToken);
			var total = totals.FirstOrDefault();

			var items = new List<ScimLogItemModel>();
			if (take > 0 && skip < total)
			{
				var skipParameter = args.Count;
				var takeParameter = skipParameter + 1;
				args.Add(skip);
				args.Add(take);

				var itemsSql = @"
SELECT l.[Id], l.[Time], l.[Kind], l.[ErrorCode], l.[Message], l.[RequestId], r.[Uri] AS [RequestUri]" + FromClause + whereClause + $@"
ORDER BY l.[Time] DESC, l.[Id] DESC
OFFSET {{{skipParameter}}} ROWS FETCH NEXT {{{takeParameter}}} ROWS ONLY";

				items = await _db.Database.SqlQueryRaw<ScimLogItemModel>(itemsSql, args.ToArray()).ToListAsync(cancellationToken);
			}

			return new PageableListModel<ScimLogItemModel>
			{
				Items = items,
				Count = items.Count,
				CountAll = total
			};
		}

		/// <summary>
		/// Clamps the requested page into safe bounds — a negative skip is raised to 0 and
		/// the take is capped to <see cref="MaxTake"/>.
		/// </summary>
		public static (int skip, int take) NormalizePage(int skip, int take)
		{
			return (Math.Max(skip, 0), Math.Clamp(take, 0, MaxTake));
		}

		/// <summary>
		/// Builds the parameterized WHERE clause over EXTScimLog (l) and its joined EXTScimRequest
		/// (r). The Kind predicate takes the Operation x Outcome cross product, so "error requests only"
		/// becomes Kind in ('create-error', 'update-error', 'deactivate-error').
		///
		/// Returns noMatch when a facet leaves no allowed value: an empty facet (all unchecked) and
		/// unknown values alike match nothing, so the service short-circuits to an empty page instead
		/// of issuing a query for it.
		/// </summary>
		public static (string whereClause, IReadOnlyList<object> parameters, bool noMatch) BuildWhere(ScimLogFilterModel filter)
		{
			var predicates = new List<string>();
			var parameters = new List<object>();

			if (filter?.Outcomes != null || filter?.Operations != null)
			{
				var outcomes = filter.Outcomes == null ? Outcomes : Outcomes.Where(o => filter.Outcomes.Contains(o, StringComparer.OrdinalIgnoreCase)).ToList();
				var operations = filter.Operations == null ? Operations : Operations.Where(o => filter.Operations.Contains(o, StringComparer.OrdinalIgnoreCase)).ToList();
				var kinds = operations.SelectMany(operation => outcomes.Select(outcome => operation + "-" + outcome)).ToList();
				if (kinds.Count == 0)
				{
					return (string.Empty, Array.Empty<object>(), true);
				}

				predicates.Add("l.[Kind] IN (" + string.Join(", ", kinds.Select((_, i) => $"{{{parameters.Count + i}}}")) + ")");
				parameters.AddRange(kinds);
			}

			// Keyword — the message or the endpoint, contains.
			var keyword = filter?.Keyword?.Trim();
			if (!string.IsNullOrEmpty(keyword))
			{
				var keywordParameter = $"{{{parameters.Count}}}";
				predicates.Add($"(l.[Message] LIKE {keywordParameter} ESCAPE '\\' OR r.[Uri] LIKE {keywordParameter} ESCAPE '\\')");
				parameters.Add("%" + EscapeLike(keyword) + "%");
			}

			var whereClause = predicates.Count == 0 ? string.Empty : "\nWHERE " + string.Join(" AND ", predicates);
			return (whereClause, parameters, false);
		}

		/// <summary>Escapes the LIKE wildcards in a keyword, so "100%" searches for a literal percent sign.</summary>
		private static string EscapeLike(string value)
		{
			return value
				.Replace("\\", "\\\\")
				.Replace("%", "\\%")
				.Replace("_", "\\_")
				.Replace("[", "\\[");
		}
	}
}
