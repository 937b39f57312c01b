/*
 * Reads global REFSetting rows by internal reference and converts their string values to the
 * requested type. The expression overload resolves a SettingRefs property to the reference string,
 * and the string overload queries without change tracking. GetActualSetting does the conversion.
 * GetApproveTriggersRaw and GetApproveTriggers turn the comma-separated ApproveTriggers setting
 * into normalised trigger names and then into models.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using Attain.Contract;
using Attain.Contract.Models;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;

namespace Attain.Storage.Entities
{
    public static class REFSettingSetExtensions
    {
        private static TType GetActualSetting<TType>(string setting)
        {
            // A missing row or a null value reaches here as null and throws ArgumentNullException,
            // so GetSetting never falls back to a default.
            ArgumentNullException.ThrowIfNull(setting);
            var type = typeof(TType);

            if (type.IsAssignableFrom(typeof(int?))){
                // Unparsable text gives null for int?. For int a parse failure gives 0, and double
                // text is read with en-US rules, so "2.5" gives 2.5.
                return (TType)(object?)(int.TryParse(setting, out var valInt)? valInt : null);
            }
            if (type.IsAssignableFrom(typeof(int))) {
                int.TryParse(setting, out var valInt);
                return (TType)(object)valInt;
            }
            if (type.IsAssignableFrom(typeof(double))) {
                double.TryParse(setting, NumberStyles.Any, CultureInfo.GetCultureInfo("en-US"), out var valDouble);
                return (TType)(object)valDouble;
            }
            if (type.IsAssignableFrom(typeof(bool))){
                return (TType)(object)(setting?.Trim() == "1");
            }
            return (TType)(object)setting;
        }

        /// <summary>
        /// Gets Setting Refs object which can be used to build labelExpression
        /// </summary>
        /// <typeparam name="TType"></typeparam>
        /// <param name="set"></param>
        /// <returns></returns>
        public static TType GetSetting<TType>(this DbSet<REFSetting> set, Expression<Func<SettingRefs, string>> labelExpression)
        {
            var settingName = labelExpression.Compile().Invoke(new SettingRefs());
            return set.GetSetting<TType>(settingName);
        }

        /// <summary>
        /// Gets Setting value
        /// </summary>
        /// <typeparam name="TType"></typeparam>
        /// <param name="set"></param>
        /// <param name="label"></param>
        /// <returns></returns>
        public static TType GetSetting<TType>(this DbSet<REFSetting> set, string label)
        {
            // AsNoTracking keeps the read out of the context's change tracker. If several rows
            // share the reference, FirstOrDefault takes one of them without any ordering.
            var setting = set.AsNoTracking().FirstOrDefault(s => s.InternalRef == label);
            return GetActualSetting<TType>(setting?.Value);
        }

        /// <summary>
        /// Gets all triggering changes that would enable approval
        /// </summary>
        /// <param name="set"></param>
        public static ICollection<string> GetApproveTriggersRaw(this DbSet<REFSetting> set)
        {
            var triggerSetting = set.GetSetting<string>(x => x.ApproveTriggers);
            if (string.IsNullOrWhiteSpace(triggerSetting)) return new List<string>();
            // Splits on commas, trims and lowercases, so " StatusId, StatusIdClosed" gives
            // "statusid" and "statusidclosed". Empty segments, as in "a,,b", stay as empty
            // strings.
            return triggerSetting
                .Split(',')
                .Select(x => x.Trim().ToLower())
                .ToList() ?? new List<string>();
        }

        /// <summary>
        /// Gets all triggering changes that would enable approval
        /// </summary>
        /// <param name="set"></param>
        public static ICollection<ApproveTriggerModel> GetApproveTriggers(this DbSet<REFSetting> set)
        {
            var temp = GetApproveTriggersRaw(set)
            .Select(x => new ApproveTriggerModel() {
                Trigger = x
            })
            .ToList();

            foreach (var item in temp)
            {
                // Only "statusidclosed" is split into trigger "statusid" with parameter "closed";
                // every other entry keeps its text and no parameter.
                if(item.Trigger == "statusidclosed") {
                    item.Trigger = "statusid";
                    item.Parameter = "closed";
                }
            }

            return temp;
        }
    }
}
