/*
 * Lists the signed-in user's notifications as a scoped chat tool and returns them as indented
 * JSON. OnExecuteAsync parses and checks the arguments, then fetches the user's notification
 * groups and flattens them. It filters the items, looks up titles only for achievements the user
 * can still open, groups the items and pages each group separately. Summary counts are built from
 * the unfiltered list. Bad input is never thrown: Error returns a small JSON object holding the
 * message.
 */
using Attain.Core.Contract;
using Attain.Module.AI.Core.Notifications;
using Attain.Module.AI.Core.Security;
using Microsoft.Extensions.DependencyInjection;
using System.Globalization;
using ILog = Attain.Contract.Logging.ILog;
using JsonException = Newtonsoft.Json.JsonException;

namespace Attain.Module.AI.Core.Tools
{
    /// <summary>
    /// Notifications panel as a tool: the signed-in user's own notifications, grouped and filterable the same way the panel shows them.
    /// </summary>
    [Export(typeof(IChatTool), DependencyScope.Scoped)]
    public class NotificationsTool : ChatToolBase
    {
        const string Format = "MyNotifications";
        /// <summary>
        /// Serves both as the schema enum and as the validation list, so a new kind needs adding
        /// only here; "any" means no type filter.
        /// </summary>
        static readonly string[] Types = { "any", "pending-approvals", "ach-end-dates-overdue", "ach-indicators-overdue", "ach-created", "ach-updated", "note-added", "note-updated" };
        static readonly string[] GroupBys = { "type", "achievement", "none" };
        /// <summary>
        /// The limit applies per group, not to the whole result: grouping by type with three groups
        /// and limit 10 can return up to 30 items.
        /// </summary>
        const int DefaultLimit = 10, MaxLimit = 25;

        readonly IUtilityServices _utilityServices;

        public NotificationsTool(ILog log, IUtilityServices utilityServices) : base(log)
        {
            _utilityServices = utilityServices ?? throw new ArgumentNullException(nameof(utilityServices));
        }

        public override string Name => "get_my_notifications";

        public override string Description => "Returns the signed-in user's own notifications, exactly as their notifications panel (the bell) shows them: events such as notes added or achievements updated, with whether the user read or flagged each one, and the computed items for overdue achievements, overdue indicators and approvals waiting for them. Use it for 'what needs my attention', 'any unread notifications', 'what did I flag', 'what's new on <achievement>' (resolve the achievement id with get_achievements first). Report the counts the result gives and link achievements with the returned links; an item about an achievement the user can no longer open has no title or link, so do not name it. For the full overdue or approval lists use get_achievements and get_achievement_detail. Read and flagged apply to events only.";

        public override object GetParametersSchema() => new
        {
            type = "object",
            properties = new
            {
                type = new { type = "string", @enum = Types, description = "One kind of notification, or 'any' (default). 'pending-approvals', 'ach-end-dates-overdue' and 'ach-indicators-overdue' are computed; the rest are events." },
                unread = new { type = "boolean", description = "Only events the user has not marked read." },
                flagged = new { type = "boolean", description = "Only events the user flagged." },
                achievementId = new { type = "integer", description = "Only notifications about this achievement." },
                since = new { type = "string", description = "Only notifications from this date, yyyy-MM-dd." },
                groupBy = new { type = "string", @enum = GroupBys, description = "'type' (default, like the panel), 'achievement', or 'none'." },
                limit = new { type = "integer", description = $"Items per group, 1 to {MaxLimit}. Default {DefaultLimit}." },
                skip = new { type = "integer", description = "Items to skip in each group, for paging. Default 0." }
            }
        };

        public override async Task<string> OnExecuteAsync(string arguments)
        {
            NotificationsParameters parameters;
            try
            {
                // Null arguments are read as an empty object, and a JSON literal null becomes
                // default parameters. Only JsonException is turned into an error result; any other
                // exception propagates.
                parameters = Newtonsoft.Json.JsonConvert.DeserializeObject<NotificationsParameters>(arguments ?? "{}") ?? new NotificationsParameters();
            }
            catch (JsonException ex)
            {
                return Error($"Invalid parameters: {ex.Message}");
            }

            // Matching ignores case and surrounding spaces, while the error message echoes the
            // value exactly as it was sent.
            var type = string.IsNullOrWhiteSpace(parameters.Type) ? "any" : parameters.Type.Trim().ToLowerInvariant();
            if (!Types.Contains(type))
                return Error($"Unknown type '{parameters.Type}'. Pass one of: {string.Join(", ", Types)}.");

            var groupBy = string.IsNullOrWhiteSpace(parameters.GroupBy) ? "type" : parameters.GroupBy.Trim().ToLowerInvariant();
            if (!GroupBys.Contains(groupBy))
                return Error($"Unknown groupBy '{parameters.GroupBy}'. Pass one of: {string.Join(", ", GroupBys)}.");

            DateTime? since = null;
            if (!string.IsNullOrWhiteSpace(parameters.Since))
            {
                // AssumeUniversal with AdjustToUniversal reads the date as UTC midnight, so the
                // server's local offset cannot move it to a neighbouring day.
                if (!DateTime.TryParseExact(parameters.Since.Trim(), "yyyy-MM-dd", CultureInfo.InvariantCulture,
                                            DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var parsed))
                    return Error("'since' must be yyyy-MM-dd, e.g. '2026-11-01'.");
                // Drops any time part and marks the value as UTC for comparison inside the filter.
                since = DateTime.SpecifyKind(parsed.Date, DateTimeKind.Utc);
            }

            // A limit of 0 becomes 1, 100 becomes 25 and a missing limit becomes 10. A negative
            // skip becomes 0.
            var limit = Math.Clamp(parameters.Limit ?? DefaultLimit, 1, MaxLimit);
            var skip = Math.Max(0, parameters.Skip);

            var groups = await _utilityServices.Notifications.GetListForCurrentIndividualAsync();
            var all = NotificationDigest.Flatten(groups);
            // "any" is passed as null so that no type filter is applied.
            var filter = new NotificationFilter(type == "any" ? null : type, parameters.Unread, parameters.Flagged, parameters.AchievementId, since);
            var filtered = NotificationDigest.Filter(all, filter);

            // Achievement titles, through the same access rule the other tools apply: a notification about something the user can't open has no title.
            var achIds = filtered.Where(e => e.AchId is > 0).Select(e => e.AchId!.Value).Distinct().ToArray();
            // Only accessible achievements get a key, and a blank title becomes "Achievement
            // {id}". A missing key therefore always means "do not name it". With no ids, the
            // access check is skipped.
            var titles = achIds.Length == 0
                            ? new Dictionary<int, string>()
                            : AchievementAccess.TrimToAccessible(_utilityServices, achIds, GroundingWorkspaceId).ToDictionary(a => a.Id, a => string.IsNullOrWhiteSpace(a.Title) ? $"Achievement {a.Id}" : a.Title!);

            // When grouping by achievement, items with no achievement and items about inaccessible
            // achievements share the single "ach:none" group. This keeps inaccessible ids out of
            // group labels.
            var grouped = groupBy switch
            {
                "achievement" => filtered.GroupBy(e => e.AchId is { } id && titles.ContainsKey(id) ? $"ach:{id}" : "ach:none"),
                "none" => filtered.GroupBy(_ => "all"),
                _ => filtered.GroupBy(e => e.Type)
            };

            var outGroups = grouped.Select(g =>
            {
                // GroupBy never yields an empty group, so First cannot throw; it supplies the
                // group's label and category.
                var first = g.First();
                var page = g.Skip(skip).Take(limit).Select(e =>
                {
                    // A null AchId looks up -1, which never matches because only positive ids are
                    // keys. achTitle stays null, so the text is built without a title and the
                    // achievement object is left out.
                    titles.TryGetValue(e.AchId ?? -1, out var achTitle);
                    return new
                    {
                        id = e.NotificationId,
                        type = e.Type,
                        date = e.At.ToString("o"),
                        text = NotificationDigest.TextOf(e, achTitle),
                        achievement = achTitle is null ? null : new { id = e.AchId, title = achTitle, link = $"./ach/{e.AchId}" },
                        read = e.Read,
                        flagged = e.Flagged
                    };
                }).ToList();

                // The shared "ach:none" group is labelled "other" instead of being given an id or
                // a title.
                object? achievement = groupBy switch
                {
                    "achievement" => first.AchId is { } achId && titles.TryGetValue(achId, out var t) ? new { id = achId, title = t, link = $"./ach/{achId}" } : "other",
                    "none" => "all",
                    _ => first.Type
                };

                // count is the group size before paging. With count 30, skip 0 and limit 10, shown
                // is 10 and hasMore is true; with count 14 and skip 10, shown is 4 and hasMore is
                // false.
                return new
                {
                    group = achievement,
                    category = groupBy == "type" ? NotificationDigest.CategoryOf(first.Type) : null,
                    count = g.Count(),
                    shown = page.Count,
                    hasMore = skip + page.Count < g.Count(),
                    items = page
                };
            }).ToList();

            // The unread and flagged counts cover every non-computed event, ignoring the filters,
            // while total counts the filtered items. byType also counts all items, computed ones
            // included.
            var showable = all.Where(e => !e.Computed).ToList();
            var result = new
            {
                summary = new
                {
                    total = filtered.Count,
                    unread = showable.Count(e => e.Read == false),
                    flagged = showable.Count(e => e.Flagged == true),
                    byType = all.GroupBy(e => e.Type).ToDictionary(g => g.Key, g => g.Count())
                },
                groups = outGroups,
                results = new
                {
                    format = Format,
                    generatedAt = DateTime.UtcNow.ToString("o"),
                    note = filtered.Count == 0 ? "No notifications match. Say so plainly; the user's panel shows the same." : outGroups.Any(g => g.hasMore)
                               ? "Some groups have more items: page with 'skip', or use get_achievements for the full lists."
                               : null
                }
            };

            // Ignoring nulls removes a null note, category or item achievement from the output
            // instead of writing them as null.
            return Newtonsoft.Json.JsonConvert.SerializeObject(result, Newtonsoft.Json.Formatting.Indented, new Newtonsoft.Json.JsonSerializerSettings
            {
                NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore
            });
        }

        /// <summary>
        /// Returned as compact JSON, carrying the same format value as a successful result.
        /// </summary>
        static string Error(string message) => Newtonsoft.Json.JsonConvert.SerializeObject(new { error = message, results = new { format = Format } });
    }
}
