namespace System;

/// <summary>
/// String helpers of the Hub module.
/// </summary>
public static class HubStringExtensions
{
    /// <summary>
    /// The text with its first character in upper case and the rest as given.
    /// </summary>
    public static string ToUpperFirst(this string input)
    {
        if (string.IsNullOrEmpty(input))
        {
            return input;
        }
        return char.ToUpper(input[0]) + input.Substring(1);
    }
}
