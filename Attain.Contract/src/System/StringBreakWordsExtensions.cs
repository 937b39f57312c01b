/*
 * Breaks a run-together (Pascal or camel case) name into words, so an enum name such as
 * RequiresConfirmation reads "Requires Confirmation". A space goes before each capital that
 * follows a lower-case letter or digit, or that starts a new word after a run of capitals.
 */
using System.Text;

namespace System
{
    public static class StringBreakWordsExtensions
    {
        public static string BreakWords(this string source)
        {
            if (string.IsNullOrEmpty(source))
                return source;

            var builder = new StringBuilder(source.Length + 8);
            for (int i = 0; i < source.Length; i++)
            {
                char c = source[i];
                if (i > 0 && char.IsUpper(c))
                {
                    char prev = source[i - 1];
                    bool nextIsLower = i + 1 < source.Length && char.IsLower(source[i + 1]);
                    if (char.IsLower(prev) || char.IsDigit(prev) || (char.IsUpper(prev) && nextIsLower))
                        builder.Append(' ');
                }
                builder.Append(c);
            }
            return builder.ToString();
        }
    }
}
