/*
 * Turns notification tiles into flat entries, filters and orders them, and writes one sentence and
 * one digest category for each. Flatten produces the entries, and Filter or TextOf then use them.
 * Each entry keeps its payload as a parsed object, so TextOf reads fields from it and never parses
 * the JSON again. TextOf relies on the caller to resolve the achievement title. A null title makes
 * every branch fall back to the generic subject and drop payload details such as note titles,
 * status, changed fields and indicator titles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Attain.Contract.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Attain.Module.AI.Core.Notifications
{
    /// <summary>
    /// Normalises notifications — the stored rows and the computed "due" tiles — into flat
    /// <see cref="NotificationEntry"/>s, and renders each one's text.
    ///
    /// Payload shapes rendered per type:
    /// <list type="bullet">
    ///   <item><description><c>ach-created</c> — <c>LoggedInUser</c>, <c>Reference</c>.</description></item>
    ///   <item><description><c>ach-updated</c> — <c>LoggedInUser</c>, <c>Reference</c>, optional <c>AchStatusTitle</c>, and optional <c>Changes</c> (a list of changed field names).</description></item>
    ///   <item><description><c>note-added</c> / <c>note-updated</c> — <c>LoggedInUser</c>, <c>Reference</c>, <c>NoteId</c>, optional <c>NoteTitle</c>.</description></item>
    ///   <item><description><c>ach-end-dates-overdue</c> — <c>Reference</c>, <c>EndDate</c> (a computed tile; no stored row).</description></item>
    ///   <item><description><c>pending-approvals</c> — optional <c>Reference</c>, optional <c>AchStatusTitle</c> (a computed tile; no stored row).</description></item>
    ///   <item><description><c>ach-indicators-overdue</c> — optional <c>Title</c>, optional <c>DueDate</c> (a computed tile; no stored row).</description></item>
    /// </list>
    /// </summary>
    public static class NotificationDigest
    {
        /// <summary>The fallback subject the owner is told about when they may no longer open the
        /// notification's achievement.</summary>
        public const string HiddenAchievement = "an achievement you can no longer open";

        /// <summary>
        /// The event types computed from achievement dates at render time rather than stored as rows.
        /// Entries of these types carry no notification id, read state, or flag.
        /// </summary>
        public static readonly IReadOnlySet<string> ComputedTypes = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "pending-approvals",
            "ach-end-dates-overdue",
            "ach-indicators-overdue"
        };

        /// <summary>
        /// The digest category — the key digests are grouped and addressed by — for each event type.
        /// </summary>
        public static readonly IReadOnlyDictionary<string, string> Categories =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                ["pending-approvals"] = "Approvals",
                ["ach-end-dates-overdue"] = "Achievements",
                ["ach-indicators-overdue"] = "Indicators",
                ["ach-created"] = "Achievements Created",
                ["ach-updated"] = "Achievements Updated",
                ["note-added"] = "Notes Created",
                ["note-updated"] = "Notes Updated",
            };

        /// <summary>
        /// Flattens a tile feed into entries, expanding each grouped notice (count &gt; 1) back into one
        /// entry per notification using the per-item reference the tile carries. A displayed notice
        /// without its own items is treated as a single notification.
        /// </summary>
        public static IReadOnlyList<NotificationEntry> Flatten(IEnumerable<NotificationTileModel> tiles)
        {
            // Entries are added tile by tile and then member by member, so members of a grouped
            // tile stay next to each other in feed order.
            var entries = new List<NotificationEntry>();

            // A null feed gives an empty list instead of throwing.
            foreach (var tile in tiles ?? Enumerable.Empty<NotificationTileModel>())
            {
                var tileType = tile.InternalRef ?? string.Empty;
                // The computed check uses the tile's type, not the member's, so every member of a
                // computed tile loses its id, read state and flag.
                var computed = ComputedTypes.Contains(tileType);

                // A tile that has no items stands in for itself, so a single notice becomes
                // exactly one entry. A tile with three items becomes three entries, and the tile's
                // own row is not added.
                var members = tile.Items is { Count: > 0 } ? tile.Items : new[] { tile };
                foreach (var member in members)
                {
                    // An item with a null or empty type takes the tile's type. For example, items
                    // with no type under an "ach-updated" tile become three "ach-updated" entries.
                    var memberType = string.IsNullOrEmpty(member.InternalRef) ? tileType : member.InternalRef;
                    var data = Parse(member.Data);
                    // The member's own AchId wins. Otherwise the payload's AchId is used, and if
                    // that is missing the result is null, which makes the entry site-wide.
                    var achId = member.AchId ?? (int?)data["AchId"];

                    // SpecifyKind only relabels the timestamp as UTC. It does not shift the clock
                    // value.
                    entries.Add(new NotificationEntry(
                        computed ? null : member.Id,
                        memberType,
                        computed,
                        DateTime.SpecifyKind(member.OccurredAt, DateTimeKind.Utc),
                        achId,
                        data,
                        computed ? null : member.Read,
                        computed ? null : member.Flagged));
                }
            }

            return entries;
        }

        /// <summary>
        /// Narrows the timeline by <paramref name="filter"/> and orders it newest first.
        /// </summary>
        public static IReadOnlyList<NotificationEntry> Filter(IEnumerable<NotificationEntry> entries, NotificationFilter filter)
        {
            // Each unset filter field lets every entry through. Read and Flagged are null for
            // computed entries, so the Unread or Flagged filter always drops them.
            // OrderByDescending is a stable sort, so entries with the same timestamp keep their
            // flattened order.
            return entries
                .Where(entry =>
                    (filter.Type is null || string.Equals(entry.Type, filter.Type, StringComparison.OrdinalIgnoreCase)) &&
                    (!filter.Unread || entry.Read == false) &&
                    (!filter.Flagged || entry.Flagged == true) &&
                    (filter.AchievementId is null || entry.AchId == filter.AchievementId) &&
                    (filter.Since is null || entry.At >= filter.Since))
                .OrderByDescending(entry => entry.At)
                .ToList();
        }

        /// <summary>
        /// Renders the human-readable text of a notification.
        /// </summary>
        /// <param name="entry">The notification.</param>
        /// <param name="achievementTitle">
        /// The title of the achievement, resolved by the caller from the
        /// <see cref="NotificationEntry.AchId"/>. <c>null</c> means the owner may no longer open
        /// that achievement (or the notification is not achievement-scoped), so it is rendered
        /// generically rather than leaking a title the owner can no longer see.
        /// </param>
        public static string TextOf(NotificationEntry entry, string achievementTitle)
        {
            var data = entry.Data;
            var hasTitle = achievementTitle is not null;
            // When the title is hidden, the subject reads "an achievement you can no longer open"
            // everywhere.
            var subject = hasTitle ? achievementTitle : HiddenAchievement;
            // Field treats a blank LoggedInUser as absent, so the sentence falls back to
            // "Someone".
            var actor = Field(data, "LoggedInUser") ?? "Someone";

            // The lowered type makes the cases match regardless of case, just as Filter and
            // Categories do.
            switch (entry.Type.ToLowerInvariant())
            {
                case "note-added":
                case "note-updated":
                {
                    var verb = entry.Type.Equals("note-added", StringComparison.OrdinalIgnoreCase) ? "added" : "updated";
                    // A hidden achievement also hides the note title, giving "Someone added a note
                    // on an achievement you can no longer open."
                    var noteTitle = hasTitle ? Field(data, "NoteTitle") : null;
                    return noteTitle is null
                        ? $"{actor} {verb} a note on {subject}."
                        : $"{actor} {verb} the note \"{noteTitle}\" on {subject}.";
                }

                case "ach-created":
                    return $"{actor} created {subject}.";

                case "ach-updated":
                {
                    var text = $"{actor} updated {subject}";
                    // The status is added only when the title is visible, for example "Someone
                    // updated Q3 Plan (status Approved)".
                    if (hasTitle && Field(data, "AchStatusTitle") is { } status)
                    {
                        text += $" (status {status})";
                    }

                    // Changed field names are also suppressed when the title is hidden. With
                    // Changes ["Budget","budget","Owner"] the sentence ends "; changed: Budget,
                    // Owner."
                    var changed = hasTitle ? ChangedFields(data) : Array.Empty<string>();
                    return changed.Count > 0
                        ? $"{text}; changed: {string.Join(", ", changed)}."
                        : $"{text}.";
                }

                case "ach-end-dates-overdue":
                    // A missing EndDate converts to null and picks the sentence without a date.
                    // Capital is needed because the subject opens the sentence, as in "An
                    // achievement you can no longer open is overdue."
                    return (DateTime?)data["EndDate"] is { } end
                        ? $"{Capital(subject)} is overdue (end date {end:yyyy-MM-dd})."
                        : $"{Capital(subject)} is overdue.";

                case "pending-approvals":
                    return $"{Capital(subject)} is waiting for your approval.";

                case "ach-indicators-overdue":
                {
                    // The indicator title follows the same hidden-title rule. The due date is
                    // shown either way, because it does not name the achievement.
                    var indicator = hasTitle ? Field(data, "Title") : null;
                    var dueDate = (DateTime?)data["DueDate"];
                    var thing = indicator is null ? "An indicator" : $"The indicator \"{indicator}\"";
                    return dueDate is { } due
                        ? $"{thing} on {subject} was due {due:yyyy-MM-dd}."
                        : $"{thing} on {subject} is overdue.";
                }

                case "ach-summary-generated":
                case "ach-summary-report":
                    // A summary with no AchId is site-wide, so no subject is added.
                    return entry.AchId is not null
                        ? $"A summary report was generated for {subject}."
                        : "A summary report was generated.";

                case "users-provisioned":
                    return "New users were provisioned.";

                case "support-ticket-created":
                    return "A support ticket was created.";

                case "password-reset-requested":
                    return "A password reset was requested.";

                default:
                    // Unknown types fall back to their humanised name, adding the subject only
                    // when an achievement is attached. For example, "goal-archived" with an AchId
                    // gives "Goal archived on Q3 Plan."
                    return $"{Humanize(entry.Type)}{(entry.AchId is null ? string.Empty : $" on {subject}")}.";
            }
        }

        /// <summary>The digest category a notification type belongs to.</summary>
        public static string CategoryOf(string type)
        {
            // Types without a mapping get their humanised name, so "users-provisioned" lands in
            // "Users provisioned" instead of failing.
            return Categories.TryGetValue(type, out var category) ? category : Humanize(type);
        }

        /// <summary>Parses a notification's JSON payload, tolerating <c>null</c>, empty, and
        /// non-object payloads by yielding an empty object.</summary>
        private static JObject Parse(string data)
        {
            // Null, empty or whitespace payloads skip the parser completely.
            if (string.IsNullOrWhiteSpace(data))
            {
                return new JObject();
            }

            try
            {
                // Valid JSON that is not an object, such as an array or a number, also becomes an
                // empty object, so indexers on the result never throw.
                return JToken.Parse(data) as JObject ?? new JObject();
            }
            catch (JsonException)
            {
                // Malformed text is caught here, so one bad row does not abort the whole Flatten.
                return new JObject();
            }
        }

        /// <summary>Reads a string-valued payload field, or <c>null</c> if it is absent, empty, or not a string.</summary>
        private static string Field(JObject data, string name)
        {
            // A present-but-blank field (e.g. "LoggedInUser": "") must read as absent — the fallback
            // name is the point — so the string check runs before trimming.
            return data[name] is JValue { Type: JTokenType.String } value && !string.IsNullOrWhiteSpace((string)value)
                ? ((string)value).Trim()
                : null;
        }

        /// <summary>
        /// The distinct, non-empty changed-field names carried by an <c>ach-updated</c> payload's
        /// <c>Changes</c> array, at most eight. Each element is either a plain field name or an
        /// object with a field name under <c>Field</c>, <c>Name</c>, <c>Property</c>, or <c>Title</c>.
        /// </summary>
        private static IReadOnlyList<string> ChangedFields(JObject data)
        {
            // A missing Changes field, or one that is not an array, yields no names.
            if (data["Changes"] is not JArray changes)
            {
                return Array.Empty<string>();
            }

            // With ["Owner", {"Name":"Budget"}, 5, " owner "] the number maps to null and is
            // dropped. " owner " is trimmed and then removed as a duplicate, because Distinct
            // ignores case and keeps the first spelling. The result is Owner, Budget. Take runs
            // after Distinct, so up to eight different names survive.
            return changes
                .Select(change => change switch
                {
                    JValue { Type: JTokenType.String } value => (string)value,
                    JObject obj => (string)(obj["Field"] ?? obj["Name"] ?? obj["Property"] ?? obj["Title"]),
                    _ => null
                })
                .Where(field => !string.IsNullOrWhiteSpace(field))
                .Select(field => field!.Trim())
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .Take(8)
                .ToList();
        }

        /// <summary>Hyphen- or underscore-separated type → a sentence-leader phrase ("ach-created" → "Ach created").</summary>
        private static string Humanize(string type)
        {
            // A null type becomes "notification". A type made only of separators trims to empty
            // and also ends up as "Notification".
            var words = (type ?? "notification").Replace('-', ' ').Replace('_', ' ').Trim();
            // Only the first character is upper-cased and the rest is kept as is, so
            // "ach_summary-v2" becomes "Ach summary v2".
            return words.Length == 0
                ? "Notification"
                : char.ToUpperInvariant(words[0]) + words[1..];
        }

        /// <summary>
        /// Empty text is returned unchanged so that indexing the first character cannot fail.
        /// </summary>
        private static string Capital(string text) =>
            text.Length == 0 ? text : char.ToUpperInvariant(text[0]) + text[1..];
    }
}
