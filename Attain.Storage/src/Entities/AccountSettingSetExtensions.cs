/*
 * Resolves a per-account setting by its reference string. The global default row must exist and
 * may first be replaced by a feature right; the account's own row then overrides it, and feature
 * rights or global REFSetting values may finally force the result before it is converted to the
 * requested type.
 */
using Attain.Contract;
using Microsoft.EntityFrameworkCore;
using System;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;

#pragma warning disable CS8600, CS8602, CS8603, CS8629
namespace Attain.Storage.Entities;

public static class AccountSettingSetExtensions
{
  /// <summary>
  /// Runs the expression on a fresh AccountSettingRefs to get the reference string, then resolves
  /// it for the context's current account.
  /// </summary>
  public static TType GetSetting<TType>(this DbSet<AccountSetting> set, AttainDbContext db, IAccountContext ctx, Expression<Func<AccountSettingRefs, string>> labelExpression)
  {
    var label = labelExpression.Compile()(new AccountSettingRefs());
    return GetSetting<TType>(set, db, ctx, label);
  }

  public static TType GetSetting<TType>(this DbSet<AccountSetting> set, AttainDbContext db, IAccountContext ctx, string internalRef, int? expAccId = default)
  {
    var type = typeof(TType);
    // An explicit account id decides which account row is read, but the feature checks receive
    // expAccId itself, which may be null.
    var accId = expAccId ?? ctx.Current.Id;

    var defSetting = db.Set<AccountDefaultSetting>().FirstOrDefault(x => x.InternalRef == internalRef);
    // A missing default row throws even when the account has its own row.
    if(defSetting is null)
      throw new Exception($"The account setting doesn't exist (reference: {internalRef}).");

    var defaultSetting = defSetting.Value;
    ValidateDefaultAccountSetting(db, ctx, internalRef, ref defaultSetting, expAccId); // may update depending on things

    var accSetting = set.FirstOrDefault(x => x.InternalRef == internalRef && x.AccountId == accId);
    // With no account row, or a null value in it, the validated default is used.
    var setting = accSetting?.Value ?? defaultSetting;
    ValidateAccountSetting(db, ctx, internalRef, ref setting, defaultSetting, expAccId); // may update depending on things

    // Checks run int?, int, double, bool, then fall back to the raw string; for example "42" gives
    // 42, while "abc" gives null as int? and 0 as int.
    if (type.IsAssignableFrom(typeof(int?)))
    {
      return (TType)(object)(int.TryParse(setting, out var number) ? number : null);
    }
    else if (type.IsAssignableFrom(typeof(int)))
    {
      int.TryParse(setting, out var number);
      return (TType)(object)number;
    }
    else if (type.IsAssignableFrom(typeof(double)))
    {
      // Parses with en-US rules, so "1,234.5" yields 1234.5; a failed parse yields 0.
      double.TryParse(setting, NumberStyles.Any, CultureInfo.GetCultureInfo("en-US"), out var val);
      return (TType)(object)val;
    }
    else if (type.IsAssignableFrom(typeof(bool)))
    {
      // Only "1" after trimming is true, so "true" or null gives false.
      return (TType)(object)(setting?.Trim() == "1");
    }
    else// if arrives bad type, default string
    {
      return (TType)(object)setting;
    }
  }

  public static void ValidateDefaultAccountSetting(AttainDbContext db, IAccountContext ctx, string internalRef, ref string defaultValue, int? expAccId = default)
  {
    if (internalRef == "general*show-inactive-ind")
    {
      var hasSpec = ctx.Service.HasFeatureActually((int)Attain.Contract.Enums.FeatureType.InactiveIndividualsDefaultOn, expAccId);
      defaultValue = (hasSpec) ? "1" : "0";
    }
  }

  public static void ValidateAccountSetting(AttainDbContext db, IAccountContext ctx, string internalRef, ref string setting, string defaultValue, int? expAccId = default)
  {
    if (internalRef == "general*show-inactive-ind")
    {
      bool hasManageSpec = ctx.Service.HasFeatureActually((int)Attain.Contract.Enums.FeatureType.InactiveIndividualsDefaultOff, expAccId);
      bool hasInactiveSpec = hasManageSpec || ctx.Service.HasFeatureActually((int)Attain.Contract.Enums.FeatureType.InactiveIndividualsDefaultOn, expAccId);
      // Either right keeps the account's value; with neither, the setting is forced to "0".
      if (!hasManageSpec && !hasInactiveSpec)
      {
        setting = "0";
        return;
      }
    }
    else if (internalRef == "general*approve-popup")
    {
      var generalSetting = db.Set<REFSetting>().GetSetting<bool>(x => x.ApprovePopup);
      // The account's choice only counts while the global ApprovePopup setting is true.
      if (!generalSetting)
      {
        setting = "0";
        return;
      }
    }
    else if (internalRef == "sync*customer-data-sync-mode")
    {
      var generalSetting = db.Set<REFSetting>().GetSetting<bool>(x => x.SyncCustomerDataSync);
      // While global customer data sync is on, the global mode overrides the account's value;
      // otherwise the account's value stands.
      if (generalSetting)
      {
        setting = db.Set<REFSetting>().GetSetting<string>(x => x.SyncCustomerDataSyncMode);
        return;
      }
    }
    else if (internalRef == "sync*customer-data-sync-range")
    {
      var generalSetting = db.Set<REFSetting>().GetSetting<bool>(x => x.SyncCustomerDataSync);
      if (generalSetting)
      {
        setting = db.Set<REFSetting>().GetSetting<string>(x => x.SyncCustomerDataSyncRange);
        return;
      }
    }
    else if (internalRef == "general*new-ui")
    {
      var hasSpec = ctx.Service.HasFeatureActually((int)Attain.Contract.Enums.FeatureType.NewLayoutSwitch, expAccId);
      if (!hasSpec)
      {
        setting = "0";
        return;
      }
    }
  }
}
