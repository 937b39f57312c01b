/*
 * Defines the exception raised when a query cannot be compiled.
 */
namespace Attain.Module.AI.Core.Query;

public sealed class QueryCompileException : Exception
{
    public QueryCompileException(string message) : base(message)
    {
    }
}
