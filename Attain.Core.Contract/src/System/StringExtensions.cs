/*
 * String helpers that look up a text setting by property name on the resolved AttainSettings and
 * fall back to a given literal, join and trim name parts, title-case text, and turn blank text
 * into null. (Named apart from the SQL helpers System.StringExtensions of Attain.Storage.Contract,
 * which callers name as StringExtensions.)
 */
using Attain.Contract;
using System;
using System.Globalization;
using System.Reflection;

namespace System
{
    public static class SettingStringExtensions
    {
        /// <summary>
        /// This method checks the literal string for a default value and attempts to retrieve the associated value from application settings
        /// </summary>
        /// <param name="default">The literal default value to check against for null or empty values (such as the result of a string.Empty invocation)</param>
        /// <param name="keyName">The name of the application setting key holding the associated value</param>
        /// <returns></returns>
        public static string IsDefaultOrGetAppSettingString(this string @default, string keyName)
        {
            // Any exception is swallowed, including the one Sfx.Resolve throws when no resolver is
            // set or AttainSettings is not registered, so the caller gets @default.
            try
            {
                var appSettings = Microsoft.Extensions.DependencyInjection.Sfx.Resolve<AttainSettings>();

                //Code performed in AttainSettingsPostConfig
                var prop = typeof(AttainSettings).GetProperty(keyName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase);

                if (prop != null)
                {
                    var str = prop.GetValue(appSettings) as string;
                    if (!string.IsNullOrWhiteSpace(str)) return str;
                }
            } 
            catch
            {
                //Fallback to default if settings openting bombs dome
            }

            // Reached when the property is missing, its value is blank or the lookup failed.
            // @default is returned as given and is never examined.
            return @default;
        }

        public static string FormatName(this string first, string last)
        {
            // Concatenating null yields empty text, so (" Ann ", null) gives "Ann " before the
            // final Trim and returns "Ann".
            return (first?.Trim() + " " + last?.Trim()).Trim();
        }

        public static string ToTitleCase2(this string input)
        {
            // The input is lowered first because ToTitleCase leaves words that are all upper case
            // unchanged. A null input returns an empty string.
            return CultureInfo.CurrentCulture.TextInfo.ToTitleCase(input?.ToLower() ?? "");
        }

        public static string NullIfEmpty(this string source)
        {
            // Text that is only whitespace also returns null.
            return String.IsNullOrWhiteSpace(source) == false ? source : null;
        }
    }
}
