using System.Text;
using System.Text.RegularExpressions;

namespace System
{
    /// <summary>
    /// Provides extension methods for string manipulation and SQL query construction.
    /// </summary>
    /// <remarks>These methods are useful for tasks such as removing SQL comments, dynamically building SQL
    /// expressions, and managing string concatenation for query logic</remarks>
    public static class StringExtensions
    {
        /// <summary>
        /// Removes single-line and multi-line SQL comments from the specified source string.
        /// </summary>
        /// <remarks>Comments within quoted strings are not removed. The method preserves whitespace and
        /// multiline formatting where possible.</remarks>
        /// <param name="source">The source SQL string from which to remove comments. Comment markers inside quoted strings are not removed.</param>
        /// <returns>A string containing the SQL code with all comments removed. Returns an empty string if the input is null or
        /// empty.</returns>
        public static string StripSqlComments(this string source)
        {
            var content = new StringBuilder(source).ToString();

            string pattern = @"(?<=^ ([^'""] |['][^']*['] |[""][^""]*[""])*) (--.*$|/\*(.|\n)*?\*/)";

            return Regex.Replace(content, pattern, "", RegexOptions.Multiline | RegexOptions.IgnorePatternWhitespace);
        }

        /// <summary>
        /// Appends the specified string expression to the source string using the SQL OR operator if the condition is
        /// true.
        /// </summary>
        /// <remarks>This method is useful for constructing SQL WHERE clauses or similar query fragments
        /// where conditional OR logic is required. If both the source and expression strings are null or empty, the
        /// result may be null or missing OR statements, depending on the condition.</remarks>
        /// <param name="source">The original SQL expression to which the OR condition may be appended. May be null.</param>
        /// <param name="condition">If <see langword="true"/>, the specified expression is appended to the source string using the SQL OR
        /// operator; otherwise, the source string is returned unchanged.</param>
        /// <param name="expression">The SQL expression to append if the condition is true. Should not be null when condition is true.</param>
        /// <returns>The resulting SQL string with the OR condition appended if the condition is true; otherwise, the original
        /// source string.</returns>
        public static string SqlOrIf(this string source, bool condition, string expression)
        {
            return source != null
                ? source + (condition ? " OR (" + expression + ")" : "")
                : (condition ? expression : null);
        }

        /// <summary>
        /// Appends the specified string expression to the source string using the SQL 'OR' operator if the condition is
        /// true.
        /// </summary>
        /// <remarks>This method is useful for constructing SQL WHERE clauses or similar query strings in a
        /// fluent style. The resulting string will only include the 'OR' clause if the condition is true and the source
        /// string is not null.</remarks>
        /// <typeparam name="TCondition">The type of the nullable condition parameter. Must be a value type.</typeparam>
        /// <param name="source">The original SQL string to which the OR condition may be added. May be null.</param>
        /// <param name="condition">If this value is not null, the specified expression is appended to the source string using the SQL 'OR'
        /// operator.</param>
        /// <param name="expression">The SQL expression to append if the condition is met. Should be a valid SQL fragment.</param>
        /// <returns>The resulting SQL string with the OR condition appended if the source is not null and the condition is
        /// true; otherwise, the original source string.</returns>
        public static string SqlOrIf<TCondition>(this string source, TCondition? condition, string expression) where TCondition : struct
        {
            return source != null
                ? source + (condition != null ? " OR (" + expression + ")" : "")
                : (condition != null ? expression : null);
        }
    }
}
