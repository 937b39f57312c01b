/*
 * Static helpers shared by logging, request handling and exports: stack-based caller names,
 * correlation id checks, port stripping, fiscal year bounds, and display text for field names and
 * values. WithInternalLogs pairs with LogString so a caller can time a section, gather its log
 * lines and reset the clock. GetEntryValue resolves status and type ids against lists the caller
 * passes in.
 */
using Attain.Contract.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Attain.Core.Contract.Misc
{
    public static class Utils
    {
        /// <summary>
        /// Client-supplied correlation id header name.
        /// </summary>
        public const string CorrelationIdHeader = "X-Attain-Correlation-Id";

        /// <summary>
        /// NoInlining keeps this method as its own stack frame, so frame 1 is the direct caller; an
        /// empty string is returned when the frame or declaring type is unavailable.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetClassName()
        {
            var stackTrace = new StackTrace();
            var frame = stackTrace.GetFrame(1);
            var method = frame?.GetMethod();
            return method?.DeclaringType?.Name ?? "";
        }

        /// <summary>
        /// Gets the name of the calling method.
        /// </summary>
        /// <returns>Name of the calling method.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetMethodName()
        {
            // Uses the same frame-1 lookup as GetClassName, but the fallback is "(unknown)" rather
            // than an empty string.
            var stackTrace = new StackTrace();
            var frame = stackTrace.GetFrame(1);
            var method = frame?.GetMethod();
            return method?.Name ?? "(unknown)";
        }

        /// <summary>
        /// Validates a client-provided correlation id header. Non-empty GUIDs only; anything else is ignored.
        /// </summary>
        /// <param name="header">Raw header value.</param>
        /// <returns>Parsed non-empty GUID, or <c>null</c> when <paramref name="header"/> is missing or invalid.</returns>
        public static Guid? ResolveCorrelationId(string? header)
        {
            if (string.IsNullOrWhiteSpace(header)) return null;
            return Guid.TryParse(header.Trim(), out var g) && g != Guid.Empty ? g : null;
        }

        /// <summary>
        /// Removes a ':port' suffix from an address ('host:port' or '[ipv6]:port'), preserving bare
        /// IPv6 values (which contain multiple ':' characters).
        /// </summary>
        /// <param name="address">Address such as a socket end point or URI authority.</param>
        /// <returns>The address without a port suffix.</returns>
        public static string? StripPort(string? address)
        {
            if (string.IsNullOrWhiteSpace(address)) return address;

            var trimmed = address.Trim();
            if (trimmed.StartsWith('['))
            {
                var closing = trimmed.IndexOf(']');
                // "[::1]:443" gives "::1"; with no closing bracket or with empty brackets, the
                // trimmed text is returned as is.
                return closing <= 1 ? trimmed : trimmed.Substring(1, closing - 1);
            }

            // Only a single colon after at least one character counts as a port: "host:8080" gives
            // "host", while "fe80::2" (several colons) and ":80" (colon first) stay unchanged.
            var colon = trimmed.IndexOf(':');
            return colon > 0 && trimmed.IndexOf(':', colon + 1) < 0
                ? trimmed.Substring(0, colon)
                : trimmed;
        }

        /// <summary>
        /// Expects fyString as "M/D-M/D" (start month and day, then end month and day) and returns
        /// [start, end] at midnight for the fiscal year holding relativeDay, which defaults to
        /// local now. With "7/1-6/30", a month-3 day in year Y comes before month 7, giving
        /// 7/1/(Y-1) to 6/30/Y; a month-8 day gives 7/1/Y to 6/30/(Y+1). Only months are compared,
        /// so the start day never shifts the year.
        /// </summary>
        public static DateTime[] GetFiscalYearRange(string fyString, DateTime? relativeDay = null)
        {
            relativeDay ??= DateTime.Now;

            var ret = new[]
            {
                new DateTime(relativeDay.Value.Year, 1, 1),
                new DateTime(relativeDay.Value.Year, 12, 31),
            };

            // Any failure, such as a null or malformed string, a non-numeric part or a day missing
            // from that month and year, lands in the empty catch; a bound not yet replaced keeps
            // its calendar-year default.
            try
            {
                var parts = fyString.Split('-');
                var part1 = parts[0].Split('/');
                var part2 = parts[1].Split('/');

                var p1BegMonth = int.Parse(part1[0]);
                var p1BegDay = int.Parse(part1[1]);
                var p2EndMonth = int.Parse(part2[0]);
                var p2EndDay = int.Parse(part2[1]);

                int beginYear, endYear;
                // A January start makes the fiscal year the calendar year, so both bounds use
                // relativeDay's year.
                if (p1BegMonth == 1)
                {
                    beginYear = relativeDay.Value.Year;
                    endYear = relativeDay.Value.Year;
                }
                else if (relativeDay.Value.Month >= p1BegMonth)
                {
                    beginYear = relativeDay.Value.Year;
                    endYear = beginYear + 1;
                }
                else
                {
                    beginYear = relativeDay.Value.Year - 1;
                    endYear = beginYear + 1;
                }

                ret[0] = new DateTime(beginYear, p1BegMonth, p1BegDay);
                ret[1] = new DateTime(endYear, p2EndMonth, p2EndDay);
            }
            catch
            {
                // Falls back to the calendar year of relativeDay when the string cannot be parsed.
            }

            return ret;
        }

        public static string GenerateCidWithSpace()
        {
            // The trailing space lets the id prefix a log line directly.
            return $"cid:{PseudoRandom.GenerateString(10)} ";
        }

        /// <summary>
        /// Runs act with the caller's stopwatch and a fresh LogString, then restarts the stopwatch
        /// so the next timed section starts from zero; the text comes back through LogString's
        /// string conversion.
        /// </summary>
        public static string WithInternalLogs(ref Stopwatch stopwatch, Action<Stopwatch, LogString> act)
        {
            ArgumentNullException.ThrowIfNull(stopwatch);
            ArgumentNullException.ThrowIfNull(act);

            var log = new LogString();
            act(stopwatch, log);
            stopwatch.Restart();
            return log;
        }

        /// <summary>
        /// The public instance property is matched case-insensitively, so "title" reads Title; if
        /// none matches, GetProperty gives null and the GetValue call throws.
        /// </summary>
        public static object GetPropValue(object src, string propName)
        {
            return src.GetType()
                .GetProperty(propName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase)
                .GetValue(src, null);
        }

        /// <summary>
        /// Known names map case-insensitively to fixed titles, with description becoming
        /// Deliverable; any other name only has its first letter upper-cased, so "ownerName"
        /// becomes "OwnerName".
        /// </summary>
        public static string FieldNameToTitle(string fieldName)
        {
            var lcFieldName = fieldName.ToLower();
            switch (lcFieldName)
            {
                case "title": return "Title";
                case "startdate": return "Start Date";
                case "enddate": return "End Date";
                case "nextdate": return "Next Date";
                case "typeid": return "Type";
                case "statusid": return "Status";
                case "description": return "Deliverable";
                default:
                    break;
            }

            if (string.IsNullOrEmpty(fieldName))
            {
                return string.Empty;
            }

            if (fieldName.Length == 1)
            {
                return char.ToUpper(fieldName[0]).ToString();
            }

            return char.ToUpper(fieldName[0]) + fieldName.Substring(1);
        }

        /// <summary>
        /// Date fields are written as MM/dd/yyyy in en-US whatever the current culture, StatusId
        /// and TypeId become the matching item's Title, and other values use ToString. Any
        /// exception, such as an id with no matching item or a value that is not a boxed int, falls
        /// back to value.ToString(), and if that also throws, to an empty string.
        /// </summary>
        public static string GetEntryValue(string field, object value, ICollection<StaItemModel> statuses, ICollection<TypItemModel> types)
        {
            if (value == null) return "";

            try
            {
                if (field.Equals("StartDate", StringComparison.CurrentCultureIgnoreCase) ||
                    field.Equals("EndDate", StringComparison.CurrentCultureIgnoreCase) ||
                    field.Equals("NextDate", StringComparison.CurrentCultureIgnoreCase))
                {
                    var dtValue = Convert.ToDateTime(value);
                    return dtValue.ToString("MM/dd/yyyy", CultureInfo.GetCultureInfo("en-US"));
                }
                if (field.Equals("StatusId", StringComparison.CurrentCultureIgnoreCase) ||
                    field.Equals("StatusId", StringComparison.CurrentCultureIgnoreCase))
                {
                    return statuses.FirstOrDefault(x => x.Id == (int)value).Title;
                }
                if (field.Equals("TypeId", StringComparison.CurrentCultureIgnoreCase) ||
                    field.Equals("TypeId", StringComparison.CurrentCultureIgnoreCase))
                {
                    return types.FirstOrDefault(x => x.Id == (int)value).Title;
                }
                return value.ToString();
            }
            catch
            {
                try
                {
                    return value.ToString();
                }
                catch
                {
                    return "";
                }
            }
        }
    }
}
