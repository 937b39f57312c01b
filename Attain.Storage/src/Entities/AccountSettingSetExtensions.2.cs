/*
 * Reads a per-account setting as a typed value. GetSetting loads the AccountDefaultSetting row for
 * the reference and lets ValidateDefaultAccountSetting adjust that default. It then uses the
 * account's own AccountSetting row, or the default when the account has none.
 * ValidateAccountSetting can then override the result from feature checks or global REFSetting
 * values before the string is converted to TType. The expression overload only turns an
 * AccountSettingRefs property into the reference string.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using Attain.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;

namespace Attain.Storage.Entities
{
    public static class AccountSettingSetExtensions
    {
        /// <summary>
        /// Gets Setting Refs object which can be used to build labelExpression
        /// </summary>
        /// <typeparam name="TType"></typeparam>
        /// <param name="set"></param>
        /// <returns></returns>
        public static TType GetSetting<TType>(this DbSet<AccountSetting> set, AttainDbContext db, IAccountContext ctx, Expression<Func<AccountSettingRefs, string>> labelExpression)
        {
            // The expression is compiled and run against a new AccountSettingRefs on every call,
            // so the result is just the string that property returns.
            var settingName = labelExpression.Compile().Invoke(new AccountSettingRefs());
            return set.GetSetting<TType>(db, ctx, settingName);
        }

        /// <summary>
        /// Gets Setting value
        /// </summary>
        /// <typeparam name="TType"></typeparam>
        /// <param name="set"></param>
        /// <param name="label"></param>
        /// <returns></returns>
        public static TType GetSetting<TType>(this DbSet<AccountSetting> set, AttainDbContext db, IAccountContext ctx, string internalRef, int? expAccId = null)
        {
            var type = typeof(TType);
            // An explicit account id takes precedence; otherwise the setting is read for the
            // current account in ctx.
            int accId = expAccId ?? ctx.Current.Id;
            // First, read a default/identifier setting used to figure out what account to read it for
            var defaultSetting = db.Set<AccountDefaultSetting>().FirstOrDefault(x => x.InternalRef == internalRef);

            // A reference with no default row throws even when the account has its own row, so
            // every readable setting needs a default entry.
            if(defaultSetting == null)
                throw new Exception($"The account setting doesn't exist (reference: {internalRef}).");

            var defaultValue = defaultSetting.Value;
            AccountSettingSetExtensions.ValidateDefaultAccountSetting(db, ctx, internalRef, ref defaultValue, expAccId);

            // Read the setting
            AccountSetting? setting = set.FirstOrDefault(x => x.InternalRef == internalRef && x.AccountId == accId);

            // If the setting doesn't exist return the default value
            var _actualValue = setting != null ? setting.Value : defaultValue;
            // Runs after the fallback, so an override here wins over both the stored value and the
            // default.
            AccountSettingSetExtensions.ValidateAccountSetting(db, ctx, internalRef, ref _actualValue, defaultValue, expAccId);

            if (type.IsAssignableFrom(typeof(int?)))
            {
                // For int? an unparsable or null value gives null, e.g. "12" gives 12 and "" gives
                // null.
                if (!int.TryParse(_actualValue, out var valInt)) return (TType)(object?)null;
                return (TType)(object)valInt;
            }
            if (type.IsAssignableFrom(typeof(int)))
            {
                // For int a failed parse leaves 0, so "abc" and a missing value both read as 0.
                int.TryParse(_actualValue, out var valInt);
                return (TType)(object)valInt;
            }
            if (type.IsAssignableFrom(typeof(double)))
            {
                // Parses with en-US rules and NumberStyles.Any, so "1,234.5" gives 1234.5; a
                // failure gives 0.
                double.TryParse(_actualValue, NumberStyles.Any, CultureInfo.GetCultureInfo("en-US"), out var valDouble);
                return (TType)(object)valDouble;
            }
            if (type.IsAssignableFrom(typeof(bool)))
            {
                // Only "1" after trimming is true; "true", "0" and null all give false.
                return (TType)(object)(_actualValue?.Trim() == "1");
            }
            return (TType)(object)_actualValue;
        }

        /// <summary>
        /// Check and validate if any key-training setting is necessary
        /// </summary>
        /// <param name="db"></param>
        /// <param name="internalRef"></param>
        /// <param name="defaultValue"></param>
        public static void ValidateDefaultAccountSetting(AttainDbContext db, IAccountContext ctx, string? internalRef, ref string defaultValue, int? expAccId = null)
        {
            // Only this reference gets a computed default: "1" when feature 60 is present for the
            // account, otherwise "0".
            if (internalRef == "general*show-inactive-ind")
            {
                var hasSub = ctx.Service.HasFeatureActually(60, expAccId);

                if (hasSub)
                    defaultValue = "1";
                else
                    defaultValue = "0";
            }
        }


        #region Account level settings validation
        public static void ValidateAccountSetting(AttainDbContext db, IAccountContext ctx, string? internalRef, ref string? setting, string? defaultValue, int? expAccId = null) 
        {
            if(internalRef == "general*show-inactive-ind") {
                // The value is forced to "0" unless feature 53 or feature 60 is present, whatever
                // the account stored.
                if (!ctx.Service.HasFeatureActually(53, expAccId) && !ctx.Service.HasFeatureActually(60, expAccId)) setting = "0";
            } else if(internalRef == "general*approve-popup") {
                // When the global ApprovePopup switch is off, the account value is forced to "0".
                // A missing global row makes this call throw.
                var btnActivated = db.Set<REFSetting>().GetSetting<bool>(x => x.ApprovePopup);
                if(!btnActivated) setting = "0";
            } else if(internalRef == "sync*customer-data-sync-mode") {
                var enabled = db.Set<REFSetting>().GetSetting<bool>(x => x.SyncCustomerDataSync);
                // When global customer data sync is on, the global mode replaces the account value
                // entirely; when off, the account value stands. The range reference below works
                // the same way.
                if(enabled) setting = db.Set<REFSetting>().GetSetting<string>(x => x.SyncCustomerDataSyncMode);
            } else if(internalRef == "sync*customer-data-sync-range") {
                var enabled = db.Set<REFSetting>().GetSetting<bool>(x => x.SyncCustomerDataSync);
                if(enabled) setting = db.Set<REFSetting>().GetSetting<string>(x => x.SyncCustomerDataSyncRange);
            } else if(internalRef == "general*new-ui" && !ctx.Service.HasFeatureActually(52, expAccId)) {
                    setting = "0";
            }
        }
        #endregion
    }
}
