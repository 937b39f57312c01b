using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Configuration;
using Attain.Core.Contract.Utility;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Attain.Core.Utility;

/// <summary>
/// Utility service for achievements-related operations.
/// </summary>
[ServiceFilter]
public partial class AchievementsUtilityService : UtilityService, IAchievementsUtilityService
{
    /// <summary>
    /// Complements missing "Added" history entries (created=true) for fields that lack one -
    /// e.g. rows synced from external sources before the feature was added. Synthesized entries
    /// are timestamped at the record's first real change.
    /// </summary>
    /// <param name="history">History records</param>
    /// <param name="fields">Field names to check/complement</param>
    private void ComplementMissingCreateValues(List<CoreItemHistoryModel> history, ICollection<string> fields)
    {
        var firstChangeDate = history
            .GroupBy(x => x.ChangedAt)
            .Select(g => new { Key = g.Key, Items = g.ToList() })
            .ToList()
            .OrderBy(x => x.Key)
            .FirstOrDefault();

        if (firstChangeDate != null && firstChangeDate.Items != null && firstChangeDate.Items.Count > 0)
        {
            var firstItem = firstChangeDate.Items.First();

            // Find fields that are not part of the first batch
            var fieldsWithCreate = firstChangeDate.Items.Select(x => x.FieldName.ToLower());
            var missingFields = fields.Except(fieldsWithCreate);

            foreach (var field in missingFields)
            {
                // Only add if it really has no create entry
                if (history.Any(i => string.Equals(i.FieldName, field, StringComparison.OrdinalIgnoreCase) && i.Created))
                    continue;

                history.Add(new CoreItemHistoryModel()
                {
                    TableName = "CORAchHistory",
                    ChangedBy = firstItem.ChangedBy,
                    ChangedAt = firstItem.ChangedAt,
                    NameChangedBy = firstItem.NameChangedBy,
                    FieldName = field,
                    FieldTitle = E2M.FieldNameToTitle(Db, field),
                    NewValue = "",
                    NewValueId = null,
                    Created = true,
                    Category = "Achievement"
                });
            }
        }
    }

    /// <summary>
    /// This will update a models tiles for notifications.
    /// </summary>
    /// <param name="achModel">Model to updated</param>
    /// <param name="id">Id to pull updates for</param>
    /// <param name="acc">Account with access to get the updates for</param>
    /// <param name="newSecurity">If new style security should be applied</param>
    public void UpdateNotificationsInAchModel(AchItemModel achModel, int id, AccountContextModel acc, bool newSecurity)
    {
        var tiles = new List<NotificationTileModel>();

        // Add from account to notifications
        var accountToNotifications = Db.Set<CORAccountToNotification>().Where(x => x.AccountId == acc.Id && x.Notification.AchId == id && x.Notification.Hidden == false && x.Hidden == false).ToList();
        if (accountToNotifications?.Count > 0)
        {
            // Add notifications
            tiles = E2M.NotificationToTileModel(accountToNotifications, newSecurity);
        }

        // Calculated notifications (status specific).  Term used in the messages (singular).
        var itemTypeName = achModel.ItemType?.Title ?? "Achievement";

        if (achModel.Overdue)
        {
            var overdueNotification = Attain.Contract.NotificationConst.AchEndDatesOverdue;
            var msg = $"{itemTypeName} overdue - {achModel.EndDate?.ToString("MMM d, yyyy") ?? "(no date)"}";
            string msgJson = JsonConvert.SerializeObject(new { Message = msg });
            // Fake account to notification join.
            tiles.Add(E2M.NotificationToTileModel(overdueNotification, achModel.EndDate, newSecurity, msgJson));
        }

        if (achModel.Status?.Active ?? false)
        {
            if (achModel.Indicators?.Count > 0)
            {
                DateTime today = DateTime.UtcNow.Date;
                // Process all overdue indicators
                foreach (var indicator in achModel.Indicators.Where(x => x.Date < today).ToList())
                {
                    var overdueNotification = Attain.Contract.NotificationConst.AchIndicatorsOverdue;
                    int link = indicator.Id;
                    DateTime? linkDate = indicator.Date;
                    string linkTitle = indicator.Date?.ToString("MMM d") ?? "An";
                    string overdueMsgJson = JsonConvert.SerializeObject(new { Link = link, LinkDate = linkDate, Message = $"{linkTitle} Indicator is overdue" });
                    // Fake account to notification join.
                    tiles.Add(E2M.NotificationToTileModel(overdueNotification, indicator.Date, newSecurity, overdueMsgJson));
                }
            }
        }

        if (achModel.Agreement != null && !achModel.Agreement.HideApproval)
        {
            // Pending agreement notification
            if (achModel.Agreement.Pending && achModel.Agreement.CanAgree)
            {
                var pendingNotification = Attain.Contract.NotificationConst.PendingApprovals;
                var msg = $"Approve {(achModel.Agreement.FirstTime ? $"this new {itemTypeName}" : "{n} change{s} to this " + itemTypeName)}";
                string msgJson = JsonConvert.SerializeObject(new { Count = achModel.Agreement.ChangesCount, Message = msg });
                tiles.Add(E2M.NotificationToTileModel(pendingNotification, DateTime.UtcNow, newSecurity, msgJson));
            }
        }

        achModel.Notifications = tiles.OrderBy(x => x.OccurredAt).ToList();
        achModel.NotificationCount = achModel.Notifications.Where(x => !x.Read).Count();
        var sugs = Db.Set<CORAchToSuggestion>().Where(x => x.AchId == id && x.Suggestion.Active).Select(x => x.Suggestion).OrderByDescending(x => x.ModifiedAt).ToList().Select(x => new SuggestionItemModel { Id = x.Id, InternalRef = x.InternalRef, Title = x.Title, Active = x.Active }).ToList();
        achModel.Suggestions = sugs;
        achModel.SuggestionCount = achModel.Suggestions.Count;
    }

    /// <summary>
    /// Generates all suggestions for a single achievement based on its current state.
    /// </summary>
    /// <param name="achId">Id of the achievement being processed.</param>
    /// <param name="timeBasedOnly">Only runs the suggestions that are time based.</param>
    public int GenerateSuggestionsForAch(int achId, bool timeBasedOnly = false)
    {
        // Load the achievement to process by Id
        var ach = Db.Set<CORAch>()
            .AsNoTracking()
            .Include(a => a.Status)
            .Include(a => a.ItemType)
            .FirstOrDefault(x => x.Id == achId);

        if (ach == null)
        {
            Log.Warning($"Achievement Id='{achId}' not found in GenerateSuggestionsForAch.");
            return 0;
        }

        // Could be long but 2-4 weeks in the future is a good value.
        var today = DateTime.UtcNow;
        var overdueIncDateSoon = DateTime.UtcNow.AddDays(14);
        var indicatorOverdueDateSoon = DateTime.UtcNow.AddDays(7);
        // Number of days as a pending agreement before it shows as an issue to the opposite editor.
        int longPendingDays = 21;

        // Feature check - only show the indicator suggestions if the feature is enabled
        bool hasIndicatorsFeature = AccountContext.Service.HasFeature((int)Attain.Contract.Enums.FeatureType.IndicatorsEnabled) && (ach.ItemType?.IndicatorOption != BaseOptions.OFF);
        var lastHistory = Db.Set<CORAchHistory>().Where(x => x.Id == achId && x.AgreeCount == ach.AgreeCount && x.Agree == false).OrderBy(x => x.ModifiedAt).FirstOrDefault();

        // Suggestions that are not time dependant
        if (!timeBasedOnly)
        {
            // Missing indicators - only valid if the feature is on
            CreateOrRemoveSuggestion(achId, Attain.Contract.SuggestionConst.MissingIndicators, ach.Status.Open && hasIndicatorsFeature && Db.Set<CORAchToAchIndicator>().Where(x => x.AchId == achId).Count() == 0);
            // Missing deliverable (skipped for closed achievements)
            CreateOrRemoveSuggestion(achId, Attain.Contract.SuggestionConst.MissingDeliverable, ach.Status.Open && string.IsNullOrWhiteSpace(ach.Description));
            // Not supporting
            CreateOrRemoveSuggestion(achId, Attain.Contract.SuggestionConst.NotSupporting, ach.Status.Open && ach.Level != 1 && Db.Set<CORAchToAch>().Where(x => x.ChildId == achId).Count() == 0);
            // Orphane
            CreateOrRemoveSuggestion(achId, Attain.Contract.SuggestionConst.Orphan, false);
        }

        // Missing future indicators - only valid if the feature is on
        CreateOrRemoveSuggestion(achId, Attain.Contract.SuggestionConst.MissingFutureIndicator, ach.Status.Open && hasIndicatorsFeature && Db.Set<CORAchToAchIndicator>().Where(x => x.AchId == achId && x.Indicator.Status.Open && x.Indicator.DueDate > today).Count() == 0);
        // Due date is overdue in less than date soon
        CreateOrRemoveSuggestion(achId, Attain.Contract.SuggestionConst.OverdueSoon, ach.Status.Open && overdueIncDateSoon > ach.EndDate && ach.EndDate > today);
        // Indicator(s) due overdue in less than date soon - only valid if the feature is on
        CreateOrRemoveSuggestion(achId, Attain.Contract.SuggestionConst.IndicatorOverdueSoon, Db.Set<CORAchToAchIndicator>().Where(x => x.AchId == achId && ach.Status.Open && x.Indicator.Status.Open && indicatorOverdueDateSoon > x.Indicator.DueDate && x.Indicator.DueDate > today).Count() > 0);
        // Long pending approval (should be ach not in a valid pending state currently)
        CreateOrRemoveSuggestion(achId, Attain.Contract.SuggestionConst.LongPendingApproval, lastHistory != null && DateTime.UtcNow.Subtract(lastHistory.ModifiedAt).Days > longPendingDays);

        // Save all the changes
        Db.SaveChanges();

        // Return count of suggestions
        return Db.Set<CORAchToSuggestion>().Where(x => x.AchId == achId && x.Suggestion.Active).Count();
    }

    private void CreateOrRemoveSuggestion(int achId, string internalRef, bool suggestionValid)
    {
        var sugRef = Db.Set<REFSuggestion>().Where(x => x.InternalRef == internalRef).FirstOrDefault() ?? throw new InvalidOperationException($"Suggestion with internal reference '{internalRef}' not found.");
        suggestionValid = suggestionValid && sugRef?.Active == true;

        // Attach the suggestion if it doesn't already exist
        var achSug = Db.Set<CORAchToSuggestion>().Where(x => x.AchId == achId && x.SuggestionId == sugRef.Id).FirstOrDefault();
        var achSugExists = achSug != null;
        if (achSug == null && suggestionValid)
        {
            Db.Set<CORAchToSuggestion>().Add(new CORAchToSuggestion() { AchId = achId, SuggestionId = sugRef.Id });
        }
        // Or remove the suggestion (if is was active and is not valid anymore)
        if (achSugExists && !suggestionValid)
        {
            Db.Set<CORAchToSuggestion>().Remove(achSug);
        }
    }

    /// <summary>
    /// Updates suggestions for achievements that have been updated within the last year (for open achievements)
    /// or the last month (for closed ones). This is more efficient than updating all achievements.
    /// </summary>
    public void UpdateSuggestionsForMeaningfulAchievements(bool timeBasedOnly)
    {
        Log.Info("Requested to update suggestions for all meaningful achievements.");
        var sw = new Stopwatch();
        sw.Start();

        // Get achievements that are:
        // 1. Open (active) achievements modified in the last year
        // 2. Closed (inactive) achievements modified in the last month
        var today = DateTime.UtcNow;
        var monthAgo = today.AddMonths(-1);
        var yearAgo = today.AddYears(-1);

        var achievementIds = Db.Set<CORAch>()
            .Include(x => x.Status)
            .Where(x => (x.Status.Open && x.ModifiedAt > yearAgo) || (!x.Status.Open && x.ModifiedAt > monthAgo))
            .Select(x => x.Id)
            .ToList();

        foreach (var achId in achievementIds)
        {
            GenerateSuggestionsForAch(achId, timeBasedOnly);
        }

        sw.Stop();
        Log.Info($"UpdateSuggestionsForMeaningfulAchievements completed: {achievementIds.Count} achievements processed in {sw.Elapsed.TotalSeconds:F1}s.");
    }

    /// <summary>
    /// Returns the full catalog of suggestion types.
    /// When includeInactive is false, only active suggestions are returned (what users should see).
    /// </summary>
    /// <param name="includeInactive">Whether to include inactive (retired) suggestions.</param>
    /// <param name="cancellationToken">Cancellation Token.</param>
    [LogBefore("get suggestion types, including inactive: {includeInactive}")]
    public async Task<IReadOnlyList<SuggestionItemModel>> GetSuggestionTypesAsync(bool includeInactive = false, CancellationToken cancellationToken = default)
    {
        return await Db.Set<REFSuggestion>().AsNoTracking().Where(s => includeInactive || s.Active).OrderBy(s => s.Title).Select(s => new SuggestionItemModel()
        {
            Id = s.Id,
            InternalRef = s.InternalRef,
            Title = s.Title,
            Active = s.Active
        }).ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Fields tracked in CORAchHistory for the achievement history view.
    /// </summary>
    internal static IReadOnlyCollection<string> HistoryFields = new List<string> { "Title", "StartDate", "EndDate", "NextDate", "StatusId", "TypeId", "Complete", "Description" }.AsReadOnly();
}
