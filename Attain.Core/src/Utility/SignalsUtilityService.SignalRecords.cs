using Attain.Contract.Models;
using Attain.Core.Contract.Utility;
using Attain.Module.Sources.Contract.Services;
using Attain.Storage;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using System.Text.RegularExpressions;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Attain.Core.Utility;

/// <summary>
/// Service for handling signals within different scopes of work.
/// </summary>
public partial class SignalsUtilityService : UtilityService, ISignalsUtilityService
{
    /// <summary>
    /// Retrieve the signal(s) associated with a specific achievement by its ID.
    /// Returns the most recent signal.
    /// </summary>
    /// <param name="achId">Achievement ID</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Signal model with all related data if found, otherwise null</returns>
    public async Task<SignalItemModel?> GetSignalForAchievementAsync(int achId, CancellationToken cancellationToken = default)
    {
        var link = await Db.Set<CORAchToSignal>()
            .AsNoTrackingWithIdentityResolution()
            .Include(l => l.Signal)
                .ThenInclude(s => s.Type)
            .Include(l => l.Signal)
                .ThenInclude(s => s.Status)
            .Include(l => l.Signal)
                .ThenInclude(s => s.Evidence)
                .ThenInclude(e => e.Type)
            .Include(l => l.Signal)
                .ThenInclude(s => s.AchievementLinks)
                    .ThenInclude(al => al.Ach)
            .Include(l => l.Signal)
                .ThenInclude(s => s.SourceLinks)
            .Where(l => l.AchId == achId)
            .OrderByDescending(l => l.Signal.DetectedAt)
            .FirstOrDefaultAsync(cancellationToken);

        return link?.Signal?.ToItemModel();
    }

    /// <summary>
    /// Set the signal status by InternalRef and return the updated SignalItemModel.
    /// </summary>
    /// <param name="signalId">Signal ID</param>
    /// <param name="statusRef">Signal status RefInternalRef (e.g., "OP", "CLD")</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>The updated signal model with all related data</returns>
    public async Task<SignalItemModel> SetSignalStatusAsync(int signalId, string statusRef, CancellationToken cancellationToken = default)
    {
        var newStatusId = await GetStatusIdByInternalRefAsync(statusRef, cancellationToken);

        var signal = await Db.Set<CORSignal>()
            .Include(s => s.Type)
            .Include(s => s.Status)
            .Include(s => s.Evidence)
                .ThenInclude(e => e.Type)
            .Include(s => s.AchievementLinks)
                .ThenInclude(l => l.Ach)
            .Include(s => s.SourceLinks)
            .FirstOrDefaultAsync(s => s.Id == signalId, cancellationToken);

        if (signal == null)
            throw new InvalidOperationException($"Signal not found: Id={signalId}");

        if (signal.StatusId != newStatusId)
        {
            signal.StatusId = newStatusId;
            signal.Status = null!;
            await Db.SaveChangesAsync(cancellationToken);
        }

        await Db.Entry(signal).Reference(s => s.Status).LoadAsync(cancellationToken);

        return signal.ToItemModel();
    }

    /// <summary>
    /// Get a signal by ID with all related data (Type, Status, Evidence, AchievementLinks, SourceLinks).
    /// </summary>
    /// <param name="signalId">Signal ID</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Signal model with all related data if found, otherwise null</returns>
    public async Task<SignalItemModel?> GetSignalByIdAsync(int signalId, CancellationToken cancellationToken = default)
    {
        // Load all accessible achievement signal IDs for achievement access checking
        var accessibleAchSignalIds = Utility.Security.AchUniqueSignals(null, false);

        var signal = await Db.Set<CORSignal>()
            .AsNoTracking()
            .Include(s => s.Type)
            .Include(s => s.Status)
            .Include(s => s.Evidence)
                .ThenInclude(e => e.Type)
            .Include(s => s.AchievementLinks)
                .ThenInclude(l => l.Ach)
            .Include(s => s.SourceLinks)
            .FirstOrDefaultAsync(s => s.Id == signalId, cancellationToken);

        if (signal == null)
            return null;

        // Access control: check both source access and achievement access
        // User can see the signal if:
        // 1. The signal has source links, OR
        // 2. The signal has achievement links and the signal is among the accessible achievement signals
        var hasSourceLinks = signal.SourceLinks != null && signal.SourceLinks.Count > 0;
        var hasAccessibleAchievements = signal.AchievementLinks != null && signal.AchievementLinks.Count > 0 &&
            accessibleAchSignalIds.Contains(signal.Id);

        if (!hasSourceLinks && !hasAccessibleAchievements)
        {
            // User doesn't have access to this signal
            return null;
        }

        // Populate RefItemTitle from SourceLinks, enrich with source title from sources module assembly service.
        var firstSourceLink = signal.SourceLinks?.FirstOrDefault();
        string? sourceTitle = null;
        if (firstSourceLink is not null && _workingSetAssemblyService is not null)
        {
            try
            {
                var lookup = await _workingSetAssemblyService.GetSourceTitlesAsync(new List<int> { firstSourceLink.SourceId }, cancellationToken);
                lookup.TryGetValue(firstSourceLink.SourceId, out sourceTitle);
            }
            catch (Exception ex)
            {
                Log.Warning($"Failed to load source title: {ex.Message}");
            }
        }

        // Filter evidence reason by achievement access: if user doesn't have access to the
        // referenced achievement, mask the achievement title in the reason.
        // For non-achievement evidence we don't act.
        var allEvidenceAchIds = new HashSet<int>();
        if (signal.Evidence is not null)
        {
            foreach (var ev in signal.Evidence)
            {
                if (string.Equals(ev.RefTable, "CORAch", StringComparison.OrdinalIgnoreCase) && ev.RefId > 0)
                    allEvidenceAchIds.Add(ev.RefId);
            }
        }

        var accessibleAchIdSet = new HashSet<int>();
        if (allEvidenceAchIds.Count > 0)
        {
            try
            {
                accessibleAchIdSet = new HashSet<int>(
                    Utility.Security.AchUniqueProperties("Id", null, false)
                        .Where(id => id.HasValue)
                        .Select(id => id!.Value)
                        .ToList()
                    .Where(id => allEvidenceAchIds.Contains(id)));
            }
            catch (Exception ex)
            {
                Log.Warning($"Failed to check achievement access for evidence: {ex.Message}");
            }
        }

        if (signal.Evidence is not null)
        {
            foreach (var ev in signal.Evidence)
            {
                if (string.Equals(ev.RefTable, "CORAch", StringComparison.OrdinalIgnoreCase) &&
                    ev.RefId > 0 &&
                    !accessibleAchIdSet.Contains(ev.RefId))
                {
                    ev.Reason = MaskAchievementTitleInReason(ev.Reason);
                }
            }
        }

        var item = signal.ToItemModel();
        if (sourceTitle is not null)
            item.RefItemTitle = sourceTitle;
        return item;
    }

    /// <summary>
    /// Purges all signals of the specified type.
    /// Deletes signals with matching TypeId along with their related CORAchToSignal, CORSignalToSource, and SignalEvidence records.
    /// Requires the 'code' parameter to equal the current minute (UtcNow.Minute) for safety.
    /// </summary>
    /// <param name="signalTypeInternalRef">The InternalRef of the signal type to purge (e.g., "ACHS.AGE.USNA")</param>
    /// <param name="code">Must equal the current minute (UtcNow.Minute) for safety</param>
    /// <param name="cancellationToken"></param>
    /// <returns>Task representing the async purge operation</returns>
    /// <exception cref="InvalidOperationException">Thrown when signal type not found or code doesn't match current minute</exception>
    public async Task PurgeSignalsAsync(string signalTypeInternalRef, int code, CancellationToken cancellationToken = default)
    {
        var currentMinute = DateTime.UtcNow.Minute;
        if (code != currentMinute)
        {
            var msg = $"PurgeSignals aborted: code {code} does not match current minute {currentMinute}.";
            Log.Warning(msg);
            throw new InvalidOperationException(msg);
        }

        // Find signal type by InternalRef
        var signalType = await Db.Set<REFSignalType>()
            .AsNoTracking()
            .FirstOrDefaultAsync(t => t.InternalRef == signalTypeInternalRef, cancellationToken);

        if (signalType == null)
        {
            var msg = $"PurgeSignals aborted: signal type not found for InternalRef='{signalTypeInternalRef}'.";
            Log.Warning(msg);
            throw new InvalidOperationException(msg);
        }

        // Find signal IDs for this type
        var signalIds = await Db.Set<CORSignal>()
            .AsNoTracking()
            .Where(s => s.TypeId == signalType.Id)
            .Select(s => s.Id)
            .ToListAsync(cancellationToken);

        if (signalIds.Count == 0)
        {
            Log.Info($"PurgeSignals: No signals found for type '{signalTypeInternalRef}'.");
            return;
        }

        Log.Info($"PurgeSignals started: type='{signalTypeInternalRef}', signalsFound={signalIds.Count}.");

        // Delete related records first (referential dependencies)
        var evidenceCount = await Db.Set<SignalEvidence>()
            .Where(e => signalIds.Contains(e.SignalId))
            .ExecuteDeleteAsync(cancellationToken);
        Log.Info($"PurgeSignals: Removed {evidenceCount} evidence record(s).");

        var achLinksCount = await Db.Set<CORAchToSignal>()
            .Where(l => signalIds.Contains(l.SignalId))
            .ExecuteDeleteAsync(cancellationToken);
        Log.Info($"PurgeSignals: Removed {achLinksCount} achievement link(s).");

        var sourceLinksCount = await Db.Set<CORSignalToSource>()
            .Where(l => signalIds.Contains(l.SignalId))
            .ExecuteDeleteAsync(cancellationToken);
        Log.Info($"PurgeSignals: Removed {sourceLinksCount} source link(s).");

        // Delete signals
        var signalsCount = await Db.Set<CORSignal>()
            .Where(s => signalIds.Contains(s.Id))
            .ExecuteDeleteAsync(cancellationToken);
        Log.Info($"PurgeSignals: Removed {signalsCount} signal(s).");

        Log.Info($"PurgeSignals completed: type='{signalTypeInternalRef}', " +
            $"signals={signalsCount}, evidence={evidenceCount}, " +
            $"achLinks={achLinksCount}, sourceLinks={sourceLinksCount}.");
    }

    private static Dictionary<string, double> Tokenize(string text)
    {
        var tokens = Regex.Matches(text.ToLowerInvariant(), @"\p{L}[\p{L}\p{N}_-]*")
            .Select(m => m.Value)
            .Where(t => t.Length > 2)
            .ToList();

        var map = new Dictionary<string, double>(StringComparer.Ordinal);
        foreach (var token in tokens)
        {
            if (map.TryGetValue(token, out var count))
                map[token] = count + 1;
            else
                map[token] = 1;
        }

        return map;
    }

    private static double[] BuildVector(Dictionary<string, double> tokenMap, IReadOnlyList<string> vocabulary)
    {
        var vector = new double[vocabulary.Count];
        for (int i = 0; i < vocabulary.Count; i++)
        {
            vector[i] = tokenMap.TryGetValue(vocabulary[i], out var value) ? value : 0;
        }
        return vector;
    }

    private static double CalculateCosineSimilarity(double[] vector1, double[] vector2)
    {
        if (vector1.Length != vector2.Length)
            return 0;

        double dotProduct = 0;
        double norm1 = 0;
        double norm2 = 0;

        for (int i = 0; i < vector1.Length; i++)
        {
            dotProduct += vector1[i] * vector2[i];
            norm1 += vector1[i] * vector1[i];
            norm2 += vector2[i] * vector2[i];
        }

        if (norm1 <= 0 || norm2 <= 0)
            return 0;

        return dotProduct / (Math.Sqrt(norm1) * Math.Sqrt(norm2));
    }

    private static double CalculateVectorNorm(double[] vector)
    {
        if (vector.Length == 0)
            return 0;

        double sumSquares = 0;
        for (int i = 0; i < vector.Length; i++)
        {
            sumSquares += vector[i] * vector[i];
        }

        return Math.Sqrt(sumSquares);
    }

    private static string FormatVectorSample(double[] vector)
    {
        if (vector.Length == 0)
            return string.Empty;

        return string.Join(", ", vector.Take(10).Select(v => v.ToString("F6", CultureInfo.InvariantCulture)));
    }

    protected bool IsAchievementEligible(bool isOpen, DateTime createdAt, DateTime now)
    {
        var ageDays = (now - createdAt).TotalDays;
        return isOpen && ageDays >= AgeThresholdDays;
    }
}
