/*
 * Sealed exception that carries only a message to its base Exception.
 */
namespace Attain.Module.AI.Core.Query;

public sealed class QueryCompileException : Exception
{
    public QueryCompileException(string message) : base(message)
    {
    }
}
