/*
 * Rewrites report filters that name a department or organization into unit ids, and returns
 * plain-English errors and hints when a name is unknown or belongs under another dimension.
 * Resolve walks the filters and sends each name in an Org-kind dimension to ResolveOne. ResolveOne
 * searches the dimension's own table, then the other table, and otherwise lists the active titles.
 * HintUnknownDimensions handles filters whose dimension the entity lacks. Every lookup goes
 * through Find, and nothing is kept between calls.
 */
using Newtonsoft.Json.Linq;

namespace Attain.Module.AI.Core.Query;

/// <summary>
/// Turns a unit NAME in a department/organization filter into its id, using the tenant's unit
/// tables. Activeness decides the row: an inactive namesake of an active unit must not silently
/// win. <see cref="QueryEntityEntry.Dimensions"/> still decides WHERE the id is filtered.
/// Pure: data in, data out.
/// </summary>
public static class QueryUnitResolver
{
	/// <summary>
	/// Caps how many active titles the unknown-name error lists; the rest are summed up as a count.
	/// </summary>
	private const int MaxListedTitles = 30;

	/// <summary>
	/// The filters carrying a unit NAME in a unit dimension's column. Null values can never
	/// carry a name.
	/// </summary>
	public static IReadOnlyList<QueryFilter> UnitNameFilters(
		QueryEntityEntry entry, IReadOnlyList<QueryFilter>? filters
	)
	{
		ArgumentNullException.ThrowIfNull(entry);

		// A null filter list acts as empty, so the result is an empty list rather than null.
		return (filters ?? Array.Empty<QueryFilter>())
			.Where(f =>
				OrgDimension(entry, f.Dimension) is not null &&
				CarriesName(f.Value)
			)
			.ToList();
	}

	/// <summary>
	/// The filters naming a dimension the entity does not have carrying non-blank TEXT.
	/// Null/empty/non-text values are left out.
	/// </summary>
	public static IReadOnlyList<QueryFilter> UnknownDimensionNameFilters(
		QueryEntityEntry entry, IReadOnlyList<QueryFilter>? filters
	)
	{
		ArgumentNullException.ThrowIfNull(entry);

		// Dimension names are compared case-insensitively against dimensions of every kind. Only
		// string tokens count, so numbers, arrays and blank text are never reported.
		return (filters ?? Array.Empty<QueryFilter>()).Where(filter =>
			!entry.Dimensions.Any(d =>
				string.Equals(d.Name, filter.Dimension, StringComparison.OrdinalIgnoreCase)) &&
			filter.Value is { Type: JTokenType.String } &&
			!string.IsNullOrWhiteSpace(filter.Value.ToString())
		).ToList();
	}

	/// <summary>
	/// Rewrites the request: name values in unit dimensions become ids (scalar, or per-item in
	/// an array). Names that resolve to nothing come back as plain-English errors; a scalar
	/// filter that does not resolve is left untouched.
	/// </summary>
	public static QueryUnitResolution Resolve(
		QueryEntityEntry entry, QueryRecordsRequest request, QueryUnits units
	)
	{
		ArgumentNullException.ThrowIfNull(entry);
		ArgumentNullException.ThrowIfNull(request);
		ArgumentNullException.ThrowIfNull(units);

		List<string> errors = new();
		List<QueryFilter> resolved = new();
		bool replaced = false;

		foreach (QueryFilter filter in request.Filters ?? Array.Empty<QueryFilter>())
		{
			QueryDimension? dimension = OrgDimension(entry, filter.Dimension);
			if (dimension is null || !CarriesName(filter.Value))
			{
				resolved.Add(filter);

				continue;
			}

			if (filter.Value is JArray array)
			{
				// Non-string items are copied as they are, and a name that fails to resolve is
				// dropped from the array with an error. With Sales as id 12, ["Sales", 7, "Nope"]
				// becomes [12, 7] plus one error for "Nope".
				JArray values = new();
				foreach (JToken item in array)
				{
					if (item.Type == JTokenType.String)
					{
						int? id = ResolveOne(entry, dimension, item.ToString(), units, errors);
						if (id is not null)
							values.Add(id.Value);
					}
					else
					{
						values.Add(item);
					}
				}

				// An array filter counts as replaced once it gets here, even when none of its
				// names resolved.
				resolved.Add(filter with { Value = values });
				replaced = true;
			}
			else
			{
				// A scalar that resolves becomes a long JValue. One that does not keeps its text,
				// while ResolveOne records the reason.
				int? id = ResolveOne(entry, dimension, filter.Value.ToString(), units, errors);
				resolved.Add(
					id is not null
						? filter with { Value = new JValue(id.Value) }
						: filter
				);

				replaced |= id is not null;
			}
		}

		// With no errors and no replacement the caller gets the same request instance back; any
		// error still yields a copy carrying the rebuilt list.
		bool unchanged = errors.Count == 0 && !replaced;

		return new QueryUnitResolution(
			unchanged ? request : request with { Filters = resolved },
			errors
		);
	}

	/// <summary>
	/// Extends the unknown-dimension errors: when a filter's text on a dimension the entity does
	/// not have names a real unit in a table the entity carries as a dimension, a hint names the
	/// dimension to filter and the id to use. The given errors come back first, unchanged.
	/// </summary>
	public static IReadOnlyList<string> HintUnknownDimensions(
		QueryEntityEntry entry,
		IReadOnlyList<QueryFilter>? filters,
		IReadOnlyList<string> errors,
		QueryUnits units
	)
	{
		ArgumentNullException.ThrowIfNull(entry);
		ArgumentNullException.ThrowIfNull(errors);
		ArgumentNullException.ThrowIfNull(units);

		// Copying leaves the caller's list untouched and keeps its errors ahead of the hints.
		List<string> hinted = [.. errors];

		foreach (QueryFilter filter in UnknownDimensionNameFilters(entry, filters))
		{
			string raw = filter.Value.ToString().Trim();

			// Every table the name resolves in adds its own hint; no match adds nothing.
			foreach ((string table, IReadOnlyList<QueryUnit> rows) in Tables(units))
			{
				string unknown = table;

				// The table name doubles as a dimension name, so a hint is added only when the
				// entity has an Org-kind dimension called "department" or "organization" and that
				// table holds the name.
				QueryDimension? dimension = OrgDimension(entry, unknown);
				QueryUnit? match = Find(rows, raw);

				if (dimension is not null && match is not null)
				{
					hinted.Add(
						$"'{raw}' is the {unknown} '{match.Title}' (id {match.Id}): query_records has no text search — " +
						$"filter dimension '{dimension.Name}' with eq {match.Id} (or the name '{match.Title}') instead of '{filter.Dimension}'."
					);
				}
			}
		}

		return hinted;
	}

	private static int?ResolveOne(
		QueryEntityEntry entry,
		QueryDimension dimension,
		string rawName,
		QueryUnits units,
		List<string> errors
	)
	{
		// Trimming here matches Find, which trims stored titles, so " Sales " finds a unit titled
		// "sales".
		string name = rawName.Trim();

		// The dimension's own table first: a match here is the unit the filter was meant.
		QueryUnit? own = Find(Table(units, dimension.Name), name);
		if (own is not null)
			return own.Id;

		// Nothing in the dimension's own table, but the name may be a unit in the OTHER table.
		foreach ((string table, IReadOnlyList<QueryUnit> rows) in Tables(units))
		{
			if (string.Equals(table, dimension.Name, StringComparison.OrdinalIgnoreCase))
				continue;

			QueryUnit? elsewhere = Find(rows, name);

			if (elsewhere is null)
				continue;

			// The first other table that holds the name decides the error and ends the search with
			// null. The message names that dimension when the entity has it, or says the entity
			// cannot be filtered by that table.
			QueryDimension? other = OrgDimension(entry, table);

			errors.Add(other is not null
				? $"'{name}' is not {Article(dimension.Name)} {dimension.Name}; it is the {table} '{elsewhere.Title}' (id {elsewhere.Id}) — filter dimension '{other.Name}' with eq {elsewhere.Id} instead."
				: $"'{name}' is not {Article(dimension.Name)} {dimension.Name}; it is the {table} '{elsewhere.Title}' (id {elsewhere.Id}), which '{entry.Entity}' cannot be filtered by.");

			return null;
		}

		// Reached only when neither table holds the name, so the message offers every active title
		// to choose from.
		errors.Add(
			$"No department or organization is named '{name}'. " +
			$"Departments: {Titles(units.Departments)}. Organizations: {Titles(units.Organizations)}. " +
			"Use one of these names (or its id), or tell the user the unit does not exist here."
		);

		return null;
	}

	private static IEnumerable<(string Name, IReadOnlyList<QueryUnit> Rows)> Tables(QueryUnits units)
	{
		yield return ("department", units.Departments);
		yield return ("organization", units.Organizations);
	}

	/// <summary>
	/// Any dimension name other than "organization", compared case-insensitively, reads the
	/// departments table.
	/// </summary>
	private static IReadOnlyList<QueryUnit> Table(QueryUnits units, string dimensionName) =>
		string.Equals(dimensionName, "organization", StringComparison.OrdinalIgnoreCase)
			? units.Organizations
			: units.Departments;

	/// <summary>
	/// Active rows win a name collision; among equals the first row wins, and
	/// <see cref="Titles"/> keeps an inactive one out of every list a user could pick from.
	/// </summary>
	private static QueryUnit? Find(IReadOnlyList<QueryUnit> table, string name) =>
		table.Where(u => string.Equals(u.Title?.Trim(), name, StringComparison.OrdinalIgnoreCase))
			.OrderByDescending(u => u.Active)
			.FirstOrDefault();

	/// <summary>
	/// Only active units are listed, sorted case-insensitively. With 45 active titles the first 30
	/// appear, followed by ", … (45 in all)"; none gives "(none)".
	/// </summary>
	private static string Titles(IReadOnlyList<QueryUnit> table)
	{
		List<string> titles = table
			.Where(u => u.Active)
			.Select(u => u.Title)
			.OrderBy(t => t, StringComparer.OrdinalIgnoreCase)
			.ToList();

		if (titles.Count == 0)
			return "(none)";

		string listed = string.Join(", ", titles.Take(MaxListedTitles));

		return titles.Count <= MaxListedTitles
			? listed
			: $"{listed}, … ({titles.Count} in all)";
	}

	/// <summary>
	/// The article depends on the first letter only: "organization" gives "an", "department" gives
	/// "a".
	/// </summary>
	private static string Article(string word) =>
		"aeiou".Contains(char.ToLowerInvariant(word[0])) ? "an" : "a";

	/// <summary>
	/// Only Org-kind dimensions qualify, so an Organization-kind dimension of the same name is not
	/// found here.
	/// </summary>
	private static QueryDimension? OrgDimension(QueryEntityEntry entry, string name) =>
		entry.Dimensions.FirstOrDefault(d =>
			d.Kind == QueryDimensionKind.Org &&
			string.Equals(d.Name, name, StringComparison.OrdinalIgnoreCase)
		);

	/// <summary>
	/// A string, or an array holding at least one string, counts as a name; null or purely numeric
	/// values do not.
	/// </summary>
	private static bool CarriesName(JToken? value) =>
		value is not null && value.Type != JTokenType.Null && (
			value.Type == JTokenType.String ||
			(value is JArray array && array.Any(t => t.Type == JTokenType.String))
		);
}
