/*
 * Resolves the signal of a given type linked to an achievement and reports whether one was
 * resolved. The achievement's eligibility (open and at least AgeThresholdDays old, via
 * IsAchievementEligible) decides which statuses may be resolved and which explanation and log
 * reason are written.
 */
using Microsoft.EntityFrameworkCore;
using Attain.Core.Contract;
using Attain.Core.Contract.Utility;
using Attain.Storage.Contract;
using Attain.Storage.Entities;

namespace Attain.Core.Utility;

/// <summary>Manages achievement signals: persists scan results and resolves raised signals.</summary>
public partial class SignalsUtilityService : UtilityService, ISignalsUtilityService
{

    #region methods

    /// <inheritdoc/>
    public async Task<bool> ResolveSignalIfAnyAsync(int               achId,
                                               string            signalTypeRef,
                                               CancellationToken cancellationToken = default)
    {
        var signalTypeId = await this.GetSignalTypeIdByInternalRefAsync(signalTypeRef, cancellationToken);

        var activeStatusId   = await this.GetStatusIdByInternalRefAsync(SignalStatusActiveRef, cancellationToken);
        var resolvedStatusId = await this.GetStatusIdByInternalRefAsync(SignalStatusResolvedRef, cancellationToken);

        var now = DateTime.UtcNow;

        var achQuery = this.Db.Set<CORAch>()
                           .AsNoTracking()
                           .Where(a => a.Id == achId);

        // Only the creation time and open flag are projected, and an achievement without a status
        // counts as closed.
        var ach = await achQuery.Select(a => new
                                       {
                                           a.CreatedAt,
                                           IsOpen = a.Status != null && a.Status.Open
                                       })
                               .FirstOrDefaultAsync(cancellationToken);

        // A missing achievement is treated as ineligible.
        var eligible = ach != null && IsAchievementEligible(ach.IsOpen, ach.CreatedAt, now);

        var relQuery = this.Db.Set<CORAchToSignal>()
                           .Include(l => l.Signal)
                           .Where(l => l.AchId == achId &&
                                       l.Signal != null &&
                                       l.Signal.TypeId == signalTypeId);

        // An eligible achievement, one with no violations, resolves any unresolved signal. An
        // ineligible one only resolves a signal whose status is exactly active.
        CORAchToSignal? rel = eligible
                                  ? await relQuery.FirstOrDefaultAsync(l => l.Signal != null &&
                                                                            l.Signal.StatusId != resolvedStatusId,
                                                                       cancellationToken)
                                  : await relQuery.FirstOrDefaultAsync(l => l.Signal != null &&
                                                                            l.Signal.StatusId == activeStatusId,
                                                                       cancellationToken);

        // Returns false when no link matches, so repeat calls do nothing.
        if (rel?.Signal == null)
        {
            return false;
        }

        rel.Signal.StatusId   = resolvedStatusId;
        rel.Signal.ResolvedAt = now;
        rel.Signal.Explanation = BuildResolutionExplanation(signalTypeRef, eligible);

        // Evidence is cleaned up before the single save of the status change.
        await RemoveObsoleteEvidenceAsync(rel.Signal.Id, cancellationToken);
        await this.Db.SaveChangesAsync(cancellationToken);

        var reason = eligible ? "no violations" : "ineligible";

        this.Log.Info($"Resolved {signalTypeRef} signal {rel.Signal.Id} for achievement {achId} ({reason}).");

        return true;
    }

    #endregion

}
