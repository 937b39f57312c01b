/*
 * Counts how many notes are linked to each requested achievement using a single grouped database
 * query, optionally counting only notes modified on or after a given date. It returns an empty
 * dictionary when no ids are given or the account lacks the sticky-notes feature.
 */
using Attain.Contract.Enums;
using Attain.Core.Contract;
using Attain.Core.Contract.Utility;
using Attain.Storage.Entities;
using Attain.Storage;

using Microsoft.EntityFrameworkCore;

using Microsoft.Extensions.Configuration;

using Microsoft.Extensions.DependencyInjection;
using Attain.Core.Contract.Configuration;
using System.Text.Json;
using Attain.Core.Configuration;
using System.Linq.Expressions;
using Attain.Contract.Models;
using Attain.Core.Contract.Services;
using System.Runtime.InteropServices.JavaScript;
using Attain.Contract.Models.Ai;
using Attain.Storage.RaptorDb.Views;

namespace Attain.Core.Utility
{
    public partial class AchievementsUtilityService : UtilityService, IAchievementsUtilityService
    {
        public async Task<IReadOnlyDictionary<int, int>> GetAchievementNoteCountsBatchAsync(int[] achIds, DateTime? since = null)
        {
            var result = new Dictionary<int, int>();
            // Null or empty ids short-circuit before any feature check or query.
            if (achIds == null || achIds.Length == 0)
                return result;

            // Without the feature, a warning is logged and callers get an empty map.
            if (!this.AccountContext.Service.HasFeature((int)FeatureType.StickyNotesEnabled))
            {
                Log.Warning($"Account does not have access to the Notes feature in {nameof(AchievementsUtilityService)}.{nameof(GetAchievementNoteCountsBatchAsync)}.");
                return result;
            }

            // No date means DateTime.MinValue, so every linked note passes the filter.
            var sinceValue = since ?? DateTime.MinValue;

            // Links with a null note are excluded, so they are never counted.
            var grouped = await Db.Set<CORAchToNote>().AsNoTracking()
                .Where(l => achIds.Contains(l.AchId) && l.Note != null && l.Note.ModifiedAt >= sinceValue)
                .GroupBy(l => l.AchId)
                .Select(g => new { AchId = g.Key, Count = g.Count() })
                .ToListAsync();

            // Achievements with no matching notes get no key rather than a zero entry; callers
            // must treat a missing key as zero.
            foreach (var item in grouped)
                result[item.AchId] = item.Count;

            return result;
        }
    }
}
