/*
 * Loads a page of the newest notes for each requested achievement in one query, optionally limited
 * to notes modified since a date, and maps them to item models with resolved author names. Paging
 * is per achievement: the database returns the newest skip-plus-take notes for each achievement,
 * and the skip and take are then applied in memory. Author names are looked up once for each
 * distinct author and proxy pair and then shared across all items.
 */
using Attain.Contract.Enums;
using Attain.Contract.Models.Ai;
using Attain.Core.Contract.Configuration;
using Attain.Core.Contract.Utility;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Core.Utility
{
    public partial class AchievementsUtilityService : UtilityService, IAchievementsUtilityService
    {
        public async Task<IReadOnlyDictionary<int, IList<AchNoteItemModel>>> GetAchievementNotesBatchAsync(
            int[] achIds, DateTime? since = null, int takePerAchievement = 20, int skipPerAchievement = 0)
        {
            var result = new Dictionary<int, IList<AchNoteItemModel>>();
            // A non-positive page size or missing ids return an empty map before the feature check
            // runs.
            if (achIds == null || achIds.Length == 0 || takePerAchievement <= 0)
            {
                return result;
            }

            // A negative skip is clamped to zero instead of rejected.
            if (skipPerAchievement < 0)
            {
                skipPerAchievement = 0;
            }

            // Without the sticky-notes feature, nothing is queried and an empty map is returned.
            if (!AccountContext.Service.HasFeature((int)FeatureType.StickyNotesEnabled))
            {
                Log.Warning("Account does not have access to the Notes feature in AchievementsUtilityService.GetAchievementNotesBatchAsync.");
                return result;
            }

            var db = Db;
            var sinceValue = since ?? DateTime.MinValue;
            // The database can only take a prefix per achievement, so it fetches skip plus take
            // rows, newest first. For example, skip 20 and take 20 fetch up to 40 notes per
            // achievement, and the first 20 are dropped in memory below.
            var rows = await db.Set<CORAch>()
                .AsNoTracking()
                .Where(a => achIds.Contains(a.Id))
                .SelectMany(a => a.AchToNote
                    .Where(l => l.Note != null && l.Note.ModifiedAt >= sinceValue)
                    .OrderByDescending(l => l.Note.ModifiedAt)
                    .Take(skipPerAchievement + takePerAchievement))
                    .Select(l => new
                    {
                        l.AchId,
                        NoteId = l.Note.Id,
                        Title = l.Note.Title,
                        Description = l.Note.Description,
                        TypeRef = l.Note.Type != null ? l.Note.Type.InternalRef : null,
                        TypeTitle = l.Note.Type != null ? l.Note.Type.Title : null,
                        l.Note.ModifiedAt,
                        l.Note.ModifiedBy,
                        l.Note.ProxyId,
                        l.Note.CreatedAt
                    })
                .ToListAsync();

            // The keys come from the same rows that are read later, so the lookup when building
            // items always finds an entry.
            var authorNames = new Dictionary<(int ModifiedBy, int? ProxyId), string?>();
            foreach (var key in rows.Select(r => (r.ModifiedBy, r.ProxyId)).Distinct())
            {
                authorNames[key] = E2M.GetNoteAuthorName(db, key.ModifiedBy, key.ProxyId);
            }

            foreach (var g in rows.GroupBy(r => r.AchId))
            {
                // The rows are ordered again per achievement because grouping in memory does not
                // keep a guaranteed order. Created is true only when the creation and modification
                // timestamps are exactly equal, meaning the note was never edited.
                var items = g
                    .OrderByDescending(r => r.ModifiedAt)
                    .Skip(skipPerAchievement)
                    .Take(takePerAchievement)
                    .Select(r => new AchNoteItemModel
                    {
                        NoteId = r.NoteId,
                        AchId = r.AchId,
                        Title = r.Title,
                        Text = r.Description,
                        TypeTitle = r.TypeTitle,
                        ModifiedAt = r.ModifiedAt,
                        Created = r.CreatedAt == r.ModifiedAt,
                        AuthorName = authorNames[(r.ModifiedBy, r.ProxyId)]
                    })
                    .ToList();
                // When the skip passes all the notes an achievement has, the page is empty and
                // that achievement gets no key.
                if (items.Count > 0)
                {
                    result[g.Key] = items;
                }
            }

            return result;
        }
    }
}
