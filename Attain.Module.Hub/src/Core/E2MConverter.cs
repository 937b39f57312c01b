/*
 * Turns attachment history rows into per-field change entries for display.
 * AttachmentHistoryToModelCollection compares one CORAttachmentHistory row with the one before it
 * in three passes: Link and Title, then any Type and Subtitle on the item the caller's converter
 * builds, then that item's SynchronizedFields matched by name. Properties are read by reflection
 * through GetPropertyValue, and each reported field becomes a HubObjectHistoryModel from
 * GenerateHubObjectHistoryItem, titled by FieldNameToDisplayName. With no previous row, every
 * field is reported and each entry is marked as created.
 */
using Attain.Contract.Models;
using Attain.Module.Hub.Storage;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Attain.Module.Hub.Core
{
    /// <summary>
    /// Entity to Model converter
    /// </summary>
    public static class E2MConverter
    {
        /// <summary>
        /// Null or empty input gives an empty string. A known name, matched case-insensitively,
        /// gives a fixed title, so "DUEDATE" gives "Due Date".
        /// </summary>
        public static string FieldNameToDisplayName(string fieldName)
        {
            if (string.IsNullOrEmpty(fieldName))
            {
                return string.Empty;
            }

            string r = string.Empty;
            switch (fieldName.ToLower())
            {
                case "title": r = "Title"; break;
                case "link": r = "Link"; break;
                case "state": r = "State"; break;
                case "type": r = "Type"; break;
                case "category": r = "Category"; break;
                case "duedate": r = "Due Date"; break;
                case "priority": r = "Priority"; break;
                case "assignee": r = "Assignee"; break;
                case "description": r = "Description"; break;
                case "url": r = "URL"; break;
                case "status": r = "Status"; break;
                case "startdate": r = "Start Date"; break;
                case "enddate": r = "End Date"; break;
                case "subtitle": r = "Subtitle"; break;
                default: 
                    // Only the first character is upper-cased and the rest keeps its casing, so
                    // "lastSyncedAt" gives "LastSyncedAt".
                    r = fieldName.Length == 1 ? char.ToUpper(fieldName[0]).ToString() : char.ToUpper(fieldName[0]) + fieldName.Substring(1);
                    break;
            }
            return r;
        }

        /// <summary>
        /// Converts an attachment history entry and its predecessor to a collection of HubObjectHistoryModel
        /// </summary>
        public static IEnumerable<HubObjectHistoryModel> AttachmentHistoryToModelCollection(HubDbContext db, CORAttachmentHistory att, CORAttachmentHistory prevAtt, Func<CORAttachmentHistory, HubObjectItemModel> convertHistoryToHubObject)
        {
            // Returns an empty sequence, not null, when att or the converter is missing.
            if (att == null || convertHistoryToHubObject == null)
            {
                return Enumerable.Empty<HubObjectHistoryModel>();
            }
            List<HubObjectHistoryModel> models = new List<HubObjectHistoryModel>();
            // The name for att.ModifiedBy is looked up once and reused for every entry below.
            string individualName = E2M.GetIndNameByAccId(db, att.ModifiedBy);
            
            // First, add all basic attachment fields that differ
            var basicFields = new List<string> { "Link", "Title" };
            // Link and Title come straight from the history rows. Without prevAtt, shouldAdd stays
            // true, and both are reported even when null.
            foreach (var field in basicFields)
            {
                bool shouldAdd = true;
                var val = GetPropertyValue(att, field);
                if (prevAtt != null)
                {
                    var prevVal = GetPropertyValue(prevAtt, field);
                    // True when exactly one side is null, or when both are set and not Equal. So
                    // "a" vs "b" adds an entry, while "a" vs "a" and null vs null add nothing.
                    shouldAdd = (prevVal != null && val != null && !val.Equals(prevVal)) || (prevVal != null && val == null) || (prevVal == null && val != null);
                }
                if (shouldAdd)
                {
                    models.Add(GenerateHubObjectHistoryItem(att, prevAtt, field, val, GetPropertyValue(prevAtt, field), individualName));
                }
            }

            // Process attachment mime type specific fields
            if (!string.IsNullOrEmpty(att.MimeType))
            {
                // A null item ends the whole call with AttainException, and entries already
                // collected are discarded.
                var hubObjectItem = convertHistoryToHubObject(att);
                // This is set only in the loop below, and only when prevAtt has a mime type. The
                // synchronized-field step reads it, so it stays null there when neither Type nor
                // Subtitle exists.
                HubObjectItemModel prevHubObjectItem = null;
                if (hubObjectItem == null)
                {
                    throw new AttainException("Invalid attachment mime type. Mime type cannot be empty.");
                }
                
                var specialFields = new List<string>();
                // GetProperty here matches the exact name, so these fields are compared only when
                // the item's runtime type has public properties named exactly Type or Subtitle.
                if (hubObjectItem.GetType().GetProperty("Type") != null) specialFields.Add("Type");
                if (hubObjectItem.GetType().GetProperty("Subtitle") != null) specialFields.Add("Subtitle");
                
                foreach (var field in specialFields)
                {
                    bool shouldAdd = true;
                    var val = GetPropertyValue(hubObjectItem, field);
                    if (prevAtt != null && !string.IsNullOrEmpty(prevAtt.MimeType))
                    {
                        prevHubObjectItem = convertHistoryToHubObject(prevAtt);
                        if (prevHubObjectItem != null)
                        {
                            var prevVal = GetPropertyValue(prevHubObjectItem, field);
                            shouldAdd = (prevVal != null && val != null && !val.Equals(prevVal)) || (prevVal != null && val == null) || (prevVal == null && val != null);
                        }
                    }
                    if (shouldAdd)
                    {
                        // When prevAtt has no mime type, prevHubObjectItem is null, so the old
                        // value is null and shouldAdd stays true.
                        models.Add(GenerateHubObjectHistoryItem(att, prevAtt, field, val, GetPropertyValue(prevHubObjectItem, field), individualName));
                    }
                }
                
                // Handle synchronized fields
                var syncedFieldsProp = hubObjectItem.GetType().GetProperty("SynchronizedFields");
                if (syncedFieldsProp != null)
                {
                    // The as cast yields null when the value isn't convertible to
                    // IEnumerable<object>, for example a list of value types; no synced fields are
                    // then compared.
                    var syncedFields = syncedFieldsProp.GetValue(hubObjectItem) as IEnumerable<dynamic>;
                    if (syncedFields != null && syncedFields.Any())
                    {
                        IEnumerable<dynamic> prevSyncedFields = null;
                        if (prevHubObjectItem != null)
                        {
                            var prevSyncedFieldsProp = prevHubObjectItem.GetType().GetProperty("SynchronizedFields");
                            prevSyncedFields = prevSyncedFieldsProp?.GetValue(prevHubObjectItem) as IEnumerable<dynamic>;
                        }

                        foreach (var field in syncedFields)
                        {
                            bool shouldAdd = true;
                            string prevVal = null;
                            var val = GetPropertyValue(field, "Value")?.ToString();
                            var fieldName = GetPropertyValue(field, "Name")?.ToString();
                            
                            if (prevSyncedFields != null && prevSyncedFields.Any() && !string.IsNullOrEmpty(fieldName))
                            {
                                // Find matching field by name in previous fields
                                var prevField = prevSyncedFields.FirstOrDefault(x => GetPropertyValue(x, "Name")?.ToString() == fieldName);
                                if (prevField != null)
                                {
                                    prevVal = GetPropertyValue(prevField, "Value")?.ToString();
                                    // Here null and empty count as equal: "" vs null adds nothing,
                                    // while "" vs "open" adds an entry.
                                    shouldAdd = (!string.IsNullOrEmpty(prevVal) && !string.IsNullOrEmpty(val) && !val.Equals(prevVal)) || (!string.IsNullOrEmpty(prevVal) && string.IsNullOrEmpty(val)) || (string.IsNullOrEmpty(prevVal) && !string.IsNullOrEmpty(val));
                                }
                            }

                            // Fields without a Name are never reported, whatever their values.
                            if (shouldAdd && !string.IsNullOrEmpty(fieldName))
                            {
                                models.Add(GenerateHubObjectHistoryItem(att, prevAtt, fieldName, val, prevVal, individualName));
                            }
                        }
                    }
                }
            }
            return models;
        }

        /// <summary>
        /// Finds a public instance property ignoring case, so "title" finds Title. A null object,
        /// an empty name or a missing property gives null. It works on dynamic items because it
        /// uses the runtime type.
        /// </summary>
        private static object GetPropertyValue(object obj, string propertyName)
        {
            if (obj == null || string.IsNullOrEmpty(propertyName)) return null;
            var prop = obj.GetType().GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase);
            return prop?.GetValue(obj);
        }

        private static string GetEntryValue(string field, object value)
        {
            if (value == null)
            {
                return string.Empty;
            }
            else
            {
                try
                {
                    // A null value or a null ToString result becomes an empty string, so NewValue
                    // is never null.
                    return value.ToString() ?? string.Empty;
                }
                catch
                {
                    try
                    {
                        return value.ToString() ?? string.Empty;
                    }
                    catch
                    {
                        return string.Empty;
                    }
                }
            }
        }

        /// <summary>
        /// Stamps the entry with current's ModifiedBy, ModifiedAt and Hidden. OldValue stays null
        /// when there is no old value, while NewValue would be an empty string. Created is true
        /// only when there is no previous row.
        /// </summary>
        private static HubObjectHistoryModel GenerateHubObjectHistoryItem(CORAttachmentHistory current, CORAttachmentHistory previous, string fieldName, object currentValue, object prevVal, string individualName)
        {
            var fieldHistory = new HubObjectHistoryModel
            {
                TableName = nameof(CORAttachmentHistory),
                ChangedBy = current.ModifiedBy,
                ChangedAt = current.ModifiedAt,
                NameChangedBy = individualName,
                FieldName = fieldName,
                FieldTitle = FieldNameToDisplayName(fieldName),
                OldValue = prevVal != null ? prevVal.ToString() : null,
                NewValue = GetEntryValue(fieldName, currentValue),
                Created = previous == null,
                Category = "Attachment",
                Hidden = current.Hidden
            };
            return fieldHistory;
        }
    }
}
