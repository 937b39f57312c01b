using System.Text.RegularExpressions;

namespace System;

public static class StringLikeExtensions
{
    /// <summary>
    /// Whether the text matches a wildcard pattern ('*' any run of characters, '?' one character), ignoring case.
    /// </summary>
    public static bool Like(this string text, string pattern)
    {
        var regex = "^" + Regex.Escape(pattern).Replace("\\*", ".*").Replace("\\?", ".") + "$";
        return Regex.IsMatch(text, regex, RegexOptions.IgnoreCase);
    }
}
