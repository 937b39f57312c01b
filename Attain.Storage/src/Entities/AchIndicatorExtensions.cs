/*
 * Compares an incoming title, due date and status with an indicator's stored values and returns
 * one change entry per differing field, using the shared UpdateChangeDetection helpers; a null due
 * date or status counts as no change.
 */
using Attain.Contract.Models;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;

#pragma warning disable CS8601, CS8603, CS8629
namespace Attain.Storage.Entities;

public static class AchIndicatorExtensions
{
  public static IList<UpdateChangeModel> DetectChanges(this AchIndicator indicator, string title, DateTime? dueDate, int? statusId)
  {
    return UpdateChangeDetection.Collect(
      UpdateChangeDetection.TextChange("Title", indicator.Title, title),
      UpdateChangeDetection.DateChange("DueDate", indicator.DueDate, dueDate),
      UpdateChangeDetection.IdChange("StatusId", indicator.StatusId, statusId));
  }
}
