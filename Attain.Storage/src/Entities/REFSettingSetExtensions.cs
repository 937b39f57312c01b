/*
 * Reads global settings from REFSetting by reference string without tracking and converts the
 * stored text to the requested type; it also splits the approve-triggers setting into a normalised
 * list of trigger models.
 */
using Attain.Contract;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Attain.Contract.Models;
using System.Globalization;
using System.Linq.Expressions;

#pragma warning disable CS8602
namespace Attain.Storage.Entities;

public static class REFSettingSetExtensions
{
  private static TType GetActualSetting<TType>(string setting)
  {
    // A missing row passes null here and throws ArgumentNullException, so an unknown label fails
    // instead of yielding a default.
    ArgumentNullException.ThrowIfNull(setting, nameof(setting));

    var type = typeof(TType);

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
      double.TryParse(setting, NumberStyles.Any, CultureInfo.GetCultureInfo("en-US"), out var val);
      return (TType)(object)val;
    }
    else if (type.IsAssignableFrom(typeof(bool)))
    {
      return (TType)(object)(setting?.Trim() == "1");
    }
    else// if arrives bad type, default string
    {
      return (TType)(object)setting;
    }
  }

  public static TType GetSetting<TType>(this DbSet<REFSetting> set, Expression<Func<SettingRefs, string>> labelExpression)
  {
    // Runs the expression on a fresh SettingRefs to get the label string.
    var label = labelExpression.Compile()(new SettingRefs());
    return GetSetting<TType>(set, label);
  }

  public static TType GetSetting<TType>(this DbSet<REFSetting> set, string label)
  {
    return GetActualSetting<TType>(set.AsNoTracking().FirstOrDefault(s => s.InternalRef == label)?.Value);
  }

  public static ICollection<string> GetApproveTriggersRaw(this DbSet<REFSetting> set)
  {
    var triggers = GetSetting<string>(set, x => x.ApproveTriggers);
    if (string.IsNullOrWhiteSpace(triggers))
      return new List<string>();
    // Splits on commas, then trims and lowercases each part, so " StatusIdClosed , Foo" becomes
    // "statusidclosed" and "foo"; empty parts from ",," stay as empty strings.
    return triggers.Split(',')?.Select(x => x.Trim().ToLower())?.ToList() ?? new List<string>();
  }

  public static ICollection<ApproveTriggerModel> GetApproveTriggers(this DbSet<REFSetting> set)
  {
    var approveTriggers = GetApproveTriggersRaw(set)
    .Select(x => new ApproveTriggerModel { Trigger = x })
    .ToList();

    foreach (var trigger in approveTriggers)
    {
      // The combined token statusidclosed becomes trigger "statusid" with parameter "closed";
      // every other trigger is left as read.
      if (trigger.Trigger == "statusidclosed")
      {
        trigger.Trigger = "statusid";
        trigger.Parameter = "closed";
      }
    }

    return approveTriggers;
  }
}
