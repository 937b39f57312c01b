/*
 * Turns query results, where each row is a column-name-to-value dictionary, into readable text.
 * Each row becomes a numbered block with one indented "name: value" line per column. At most 100
 * rows are shown, followed by a line counting the rest, and long values are truncated by
 * FormatValue.
 */
using System.Text;

namespace Attain.Core.Utility;

internal static class QueryResultFormatter {

  private const int MaxDisplayRows = 100;
  private const int MaxStringLength = 500;

  internal static string FormatResultData(List<Dictionary<string, object>> results) {
    // A null or empty list yields a fixed message instead of an empty string.
    if (results == null || results.Count == 0) {
      return "No data returned.";
    }

    var sb = new StringBuilder();
    var totalRows = results.Count;
    // Example: 250 rows print 100 blocks plus "... and 150 more rows (showing first 100)".
    var displayRows = Math.Min(MaxDisplayRows, totalRows);

    for (var i = 0; i < displayRows; i++) {
      sb.AppendLine($"Row {i + 1}:");
      foreach (var kvp in results[i]) {
        var value = FormatValue(kvp.Value);
        sb.AppendLine($"  {kvp.Key}: {value}");
      }
      sb.AppendLine();
    }

    if (totalRows > displayRows) {
      sb.AppendLine($"... and {totalRows - displayRows} more rows (showing first {displayRows})");
    }

    return sb.ToString();
  }

  internal static string FormatValue(object? value) {
    if (value == null) {
      return "NULL";
    }

    // Dates use a fixed 24-hour format, independent of the current culture.
    if (value is DateTime dt) {
      return dt.ToString("yyyy-MM-dd HH:mm:ss");
    }

    if (value is bool b) {
      return b ? "true" : "false";
    }

    // Binary values report only their length.
    if (value is byte[] bytes) {
      return $"<binary data, {bytes.Length} bytes>";
    }

    var str = value.ToString() ?? string.Empty;
    // Example: a 600-character value keeps its first 497 characters plus "...", exactly 500
    // characters.
    if (str.Length > MaxStringLength) {
      return str[..(MaxStringLength - 3)] + "...";
    }

    return str;
  }
}
