/*
 * Declares the records a queryable entity is built from: the source view with its joins, the
 * dimensions that may be filtered or grouped, plain fields and authored aggregate measures. The
 * Find helpers look names up case-insensitively. They return null for a null, empty or whitespace
 * name, and the first entry wins when two share a name.
 */
namespace Attain.Module.AI.Core.Query;

/// <summary>
/// One queryable thing: a stable name for questions and the API, the FROM/WHERE that finds
/// its rows in tenant truth, and the columns a question may use. Entries are authoring, not
/// configuration — added here in code, reviewed like any other change.
/// </summary>
public sealed record QueryEntityEntry(
	string Entity,
	string Title,
	QuerySecurityRoot Root,
	IReadOnlyList<QueryDimension> Dimensions,
	IReadOnlyList<QueryField> Fields,
	IReadOnlyList<QueryMeasureExpr> Measures)
{
	/// <summary>
	/// Searches dimensions of every kind, unlike QueryUnitResolver's own lookup, which keeps
	/// Org-kind dimensions only.
	/// </summary>
	public QueryDimension? FindDimension(string? name) =>
		string.IsNullOrWhiteSpace(name)
			? null
			: Dimensions.FirstOrDefault(d => string.Equals(d.Name, name, StringComparison.OrdinalIgnoreCase));

	public QueryField? FindField(string? name) =>
		string.IsNullOrWhiteSpace(name)
			? null
			: Fields.FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));

	public QueryMeasureExpr? FindMeasure(string? name) =>
		string.IsNullOrWhiteSpace(name)
			? null
			: Measures.FirstOrDefault(m => string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase));
}

/// <summary>
/// A governed source root: exact <c>FROM [schema].[view]</c> text plus any joins that preserve
/// tenant and soft-delete semantics, with the aliases the rest of the catalogue references.
/// </summary>
public sealed record QuerySecurityRoot(
	string ViewName,
	string RootAlias)
{
	/// <summary>
	/// Defaults to "dbo" unless another schema is set when the record is created.
	/// </summary>
	public string Schema { get; init; } = "dbo";

	/// <summary>Additional joined aliases.</summary>
	public IReadOnlyList<QueryJoinPath> Joins { get; init; } = [];
}

/// <summary>
/// A join chain off a governed root.
/// </summary>
/// <param name="Root">The governed base view the path roots at.</param>
/// <param name="JoinFromRootSql">Verbatim FROM + JOIN chain anchored at the root alias.</param>
/// <param name="Notes">Optional notes.</param>
public sealed record QueryJoinPath(
	QuerySecurityRoot Root,
	string JoinFromRootSql,
	string? Notes = null);

/// <summary>
/// QueryUnitResolver treats only Org as a unit dimension. Names filtered under an Organization-kind
/// dimension pass through unresolved and get no hint, because the entity does have that dimension.
/// </summary>
public enum QueryDimensionKind
{
	/// <summary>A governed organisation/department id (projected on the root as <see cref="QueryDimension.ColumnSql"/>)</summary>
	Org,

	Organization
}

/// <summary>A dimension is both a column and an allowlist: the request may only filter/group by columns defined here.</summary>
public sealed record QueryDimension(

	string Name,
	QueryDimensionKind Kind,
	string ColumnSql,
	bool Groupable,
	string? GroupLabelSql = null,
	string? ProxyColumnSql = null,
	string? GroupKeySql = null,
	string? StatusSubject = null);

/// <summary>A column on the governed root.</summary>
public sealed record QueryField(
	string Name,
	string ColumnSql,
	bool Json = false);

/// <summary>
/// A governed measure: authored aggregate SQL, with the optional join it needs
/// (<see cref="JoinSql"/>).
/// </summary>
public sealed record QueryMeasureExpr(
	string Name,
	string Sql,
	string? Notes = null,
	string? JoinSql = null);
