/*
 * Fills "{token}" placeholders in a template from named values; a token may be a dotted path
 * walked through public properties and fields by reflection. Resolved values become strings, with
 * enumerables flattened into ", " lists. An unresolved token is replaced by its bare text without
 * braces, or by empty text when replaceEmpty is set. The MethodInfo overload first turns a
 * method's parameter names and argument values into the dictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Attain.Contract.Misc;

public static class TokenFormatter
{
    public static string Format(
        string template,
        IDictionary<string, object> args,
        bool replaceEmpty = false)
    {
        // Match anything inside braces
        const string pattern = @"\{([^}]+)\}";

        // Placeholders cannot nest and "{}" is never matched because at least one character is
        // required. Example: "Hi {User.Name}" with User whose Name is "Ann" gives "Hi Ann";
        // "{Missing}" gives "Missing" unless replaceEmpty is set.
        return Regex.Replace(
            template,
            pattern,
            match =>
            {
                var token = match.Groups[1].Value;

                var value = GetValueFromToken(token, args);

                // Convert nested arrays into ', ' separated list
                string? rendered = ValueToString(value);

                if (rendered == null)
                {
                    if (!replaceEmpty)
                        return token;
                    rendered = string.Empty;
                }

                return rendered;
            });
    }

    // Converts value that can contain arrays (at any level) into string
    private static string? ValueToString(object? value)
    {
        // The string case must precede IEnumerable, because a string is itself enumerable and
        // would otherwise render "ab" as "a, b". Nested lists recurse: [1, [2, 3]] gives "1, 2,
        // 3", and a null element joins as empty text.
        return value switch
        {
            null => null,
            string s => s,
            IEnumerable e => string.Join(", ", e.Cast<object>().Select(ValueToString)),
            _ => value.ToString()
        };
    }

    public static string Format(
        string template,
        MethodInfo targetMethod,
        object[] args,
        bool replaceEmpty = false)
    {
        var dict = DictionaryFromMethodInfo(targetMethod, args);
        return Format(template, dict, replaceEmpty);
    }

    /// <summary>
    /// Supports nested property / field access using dot notation:
    ///
    ///   Widget.Rect.Left
    ///   SomeClass.Data.Callback.Method.DeclaringType.Name
    /// </summary>
    private static object? GetValueFromToken(
        string token,
        IDictionary<string, object>? args)
    {
        if(args == null)
            return null;

        // Split: ["Widget", "Rect", "Left"]
        var parts = token.Split('.');

        // First part must match a dictionary key
        var rootName = parts[0];
        // The root lookup follows the dictionary's comparer; the one built from method parameters
        // is case-sensitive, while member lookups below ignore case.
        if(!args.TryGetValue(rootName, out var current))
            return null; // root not in dict → leave token

        // Walk the remaining path
        for(var i = 1; i < parts.Length; i++)
        {
            // A null part way along the path makes the whole token unresolved.
            if(current == null)
                return null;

            var memberName = parts[i];
            // Uses the runtime type, so members declared only on a derived type are found.
            var type = current.GetType();

            // 1) Try property
            // A property hidden by a derived one of another type ('new') is listed twice: the derived one comes first.
            var prop = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(p => string.Equals(p.Name, memberName, StringComparison.OrdinalIgnoreCase));

            // A property is tried before a field of the same name.
            if(prop != null)
            {
                current = prop.GetValue(current);
                continue;
            }

            // 2) Try field
            var field = type.GetField(
                memberName,
                BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);

            if(field != null)
            {
                current = field.GetValue(current);
                continue;
            }

            // Not found at this level
            return null;
        }

        // Successfully walked the full path
        return current;
    }

    private static IDictionary<string, Object?> DictionaryFromMethodInfo(
        MethodInfo targetMethod,
        object?[]? args)
    {
        ArgumentNullException.ThrowIfNull(targetMethod, nameof(targetMethod));

        // With no arguments every token is unresolved.
        if(args is null || args.Length == 0)
            return new Dictionary<string, object?>();

        // Extract parameter names in declaration order
        var paramNames = targetMethod
            .GetParameters()
            .Select(p => p.Name)
            .ToArray();

        var dict = new Dictionary<string, object?>();

        // Pairs names and values by position up to the shorter of the two arrays.
        var count = Math.Min(paramNames.Length, args.Length);
        for(var i = 0; i < count; i++)
        {
            var name = paramNames[i];
            var value = args[i];

            // Null arguments are left out, so their tokens behave as unresolved.
            if(!string.IsNullOrEmpty(name) && value != null)
                dict[name] = value;
        }

        return dict;
    }
}
