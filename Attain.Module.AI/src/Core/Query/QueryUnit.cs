using System.Collections.Generic;

namespace Attain.Module.AI.Core.Query;

/// <summary>One department or organization unit.</summary>
public sealed record QueryUnit(int Id, string Title, bool Active);

/// <summary>The departments and organizations a request may be scoped by.</summary>
public sealed record QueryUnits(IReadOnlyList<QueryUnit> Departments, IReadOnlyList<QueryUnit> Organizations);

/// <summary>The outcome of resolving one request: the resolved request plus the errors
/// that say why it could not be resolved.</summary>
public sealed record QueryUnitResolution(
    QueryRecordsRequest Request,
    IReadOnlyList<string> Errors);
