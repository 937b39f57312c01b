using Newtonsoft.Json.Linq;

namespace Attain.Module.AI.Core.Query
{
    /// <summary>
    /// A filter term: a dimension, an operator and a JSON value.
    /// </summary>
    public sealed record QueryFilter(string Dimension, string Op, JToken Value);

    public sealed record QueryMeasure(string Fn, string Of);

    /// <summary>A date range; `Named` is its label.</summary>
    public sealed record QueryTimeRange(string From, string To, string Named);
}
