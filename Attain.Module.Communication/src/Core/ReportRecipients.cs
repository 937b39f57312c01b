/*
 * Turns a free-text address list into new recipient rows for one rule action. It skips entries
 * that fail a basic address-shape check, and entries already present in the existing rows or
 * earlier in the list, ignoring case.
 */
using Attain.Storage.Entities;

namespace Attain.Module.Communication.Core;

public static class ReportRecipients
{
    static readonly char[] AddressSeparators = [',', ';', ' ', '\t', '\r', '\n'];

    public static List<RULActToExt> FromAddressList(string addresses, IEnumerable<RULActToExt> existing, int ruleId, int actionId)
    {
        var existingSet = new HashSet<string>(existing
            .Where(x => !string.IsNullOrWhiteSpace(x.ExternalAddress))
            .Select(x => x.ExternalAddress!.Trim()), StringComparer.OrdinalIgnoreCase);

        var outputList = new List<RULActToExt>();

        foreach (var address in (addresses ?? "").Split(AddressSeparators, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            if (!IsAddress(address) || !existingSet.Add(address))
                continue;

            outputList.Add(new RULActToExt { RuleId = ruleId, ActionId = actionId, ExternalAddress = address });
        }

        return outputList;
    }

    static bool IsAddress(string value)
    {
        var at = value.IndexOf('@');

        // The value needs exactly one '@', not in the first position, and a '.' at least two
        // characters after it. It may not end with '.'. For example, "x@.com" is rejected because
        // its dot sits right after the '@'.
        return at > 0
            && at == value.LastIndexOf('@')
            && value.IndexOf('.', at) > at + 1
            && !value.EndsWith('.');
    }
}
