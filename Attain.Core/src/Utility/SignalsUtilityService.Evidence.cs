/*
 * Brings the stored evidence rows of one signal in line with a fresh list of (type, reason)
 * violations. Rows whose type is no longer reported are deleted, newly reported types get a row
 * pointing at the achievement, and changed reasons are overwritten. Deletes run in the database at
 * once through ExecuteDeleteAsync. Additions and reason edits are only tracked, so the caller must
 * call SaveChangesAsync for them to persist. The return value tells whether anything changed.
 */
using Attain.Core.Contract.Utility;
using Attain.Storage.Logging;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;

namespace Attain.Core.Utility;

public partial class SignalsUtilityService: UtilityService, ISignalsUtilityService
{
    public async Task<bool> UpsertEvidenceAsync(CORSignal? signal, IList<(string type, string reason)> violations, int achId, int? achievementAgeDays, CancellationToken cancellationToken)
    {
        if (signal == null) return false;
        var anyChange = false;

        var typeRefs = violations.Select(v => v.type).Distinct().ToArray();
        // A violation type with no REFEvidenceType row is missing from typeById. It is skipped
        // below, and because it has no id it cannot keep any existing row from being pruned.
        var typeById = await Db.Set<REFEvidenceType>().AsNoTracking()
            .Where(t => typeRefs.Contains(t.InternalRef))
            .Select(t => new { t.InternalRef, t.Id })
            .ToDictionaryAsync(t => t.InternalRef, t => t.Id, cancellationToken);

        var existing = await Db.Set<SignalEvidence>()
            .Where(e => e.SignalId == signal.Id)
            .Select(e => new { e.Id, e.SignalId, e.TypeId, e.Reason })
            .ToListAsync(cancellationToken);

        // Prune rows whose type no longer produces evidence at all.
        var keepTypeIds = new HashSet<int>(typeById.Values);
        var obsoleteIds = existing.Where(e => !keepTypeIds.Contains(e.TypeId)).Select(e => e.Id).ToList();
        if (obsoleteIds.Count > 0)
        {
            var removed = await Db.Set<SignalEvidence>().Where(e => obsoleteIds.Contains(e.Id)).ExecuteDeleteAsync(cancellationToken);
            if (removed > 0)
            {
                Log.Info($"Removed {removed} obsolete evidence record(s) for signal {signal.Id}");
                anyChange = true;
            }
        }

        foreach (var (type, reason0) in violations)
        {
            if (!typeById.TryGetValue(type, out var typeId)) continue;

            var reason = reason0;
            // For 'age-threshold', upgrade the reason to the exact days if we know them.
            if (type == "age-threshold" && achievementAgeDays.HasValue)
            {
                // Only a reason without the word "days" is replaced. With an age of 45, "Too old"
                // becomes "Achievement age is 45 days".
                if (!reason.Contains("days")) reason = $"Achievement age is {achievementAgeDays.Value} days";
            }

            // Existing rows are matched by type alone, so one row per type is expected for each
            // signal.
            var found = existing.FirstOrDefault(e => e.TypeId == typeId);
            if (found == null)
            {
                Db.Set<SignalEvidence>().Add(new()
                {
                    Signal = signal,
                    TypeId = typeId,
                    RefTable = "CORAch",
                    RefId = achId,
                    Reason = reason
                });
                anyChange = true;
                continue;
            }
            // The comparison is ordinal, so a change in letter case alone counts as a change. Only
            // then is the tracked entity loaded, because the snapshot above is a projection and
            // cannot be edited.
            if (!string.Equals(found.Reason, reason, StringComparison.Ordinal))
            {
                var ev = await Db.Set<SignalEvidence>().FirstAsync(x => x.Id == found.Id, cancellationToken);
                ev.Reason = reason;
                anyChange = true;
            }
        }
        return anyChange;
    }
}
