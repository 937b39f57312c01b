namespace Attain.Module.Help.Core.Versioning;

/// <summary>
/// Pair containing a Help version and a row corresponding to it (optional).
/// </summary>
/// <typeparam name="T">The type of the row, as returned by the repository.</typeparam>
/// <param name="Row">The help entry row.</param>
/// <param name="RowVersion">The help entry version that is targeted.</param>
/// <param name="NextVersion">The closest version to the one being targeted.</param>
public sealed record HelpVersionChoice<T>(T Row, string RowVersion, string NextVersion)
{
}
