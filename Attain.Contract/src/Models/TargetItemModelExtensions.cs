/*
 * Parses a target's FormattedValue as a decimal after removing spaces, "$" and "%", with comma
 * groups and a dot decimal whatever the current culture. "$1,234.50" gives 1234.50 and "12 %"
 * gives 12; text that still fails to parse throws FormatException.
 */
using System.Globalization;

namespace Attain.Contract.Models;

public static class TargetItemModelExtensions {
    public static decimal GetDecimalValue(this TargetItemModel source) {
        return Convert.ToDecimal(source.FormattedValue.Replace(" ", "").Replace("$", "").Replace("%", ""), new NumberFormatInfo() {
            NumberGroupSeparator = ",",
            NumberDecimalSeparator = ".",
        });
    }
}
