/*
 * Lets LINQ queries call the database's built-in JSON_VALUE; direct calls throw
 * NotSupportedException.
 */
namespace Microsoft.EntityFrameworkCore
{
    public static class DbFunctionExtensions
    {
        [DbFunction("JSON_VALUE", IsBuiltIn = true)]
        public static string? JsonValue(this string expression, string path)
        {
            throw new NotSupportedException();
        }
    }
}
