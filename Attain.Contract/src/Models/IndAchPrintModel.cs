/*
 * Print data for one achievement: title, deliverable, indicators, approval time and approver,
 * status and incentive value; ApprovedAt and IncentiveValue are nullable, so null means unset.
 */
using System;
using System.Collections.Generic;

namespace Attain.Contract.Models;

public class IndAchPrintModel
{
    public int Id { get; set; }
    public string Title { get; set; }
    public string Deliverable { get; set; }
    public ICollection<IndicatorItemModel> Indicators { get; set; }
    public DateTime? ApprovedAt { get; set; }
    public string ApprovedBy { get; set; }
    public StaItemModel Status { get; set; }
    public int? IncentiveValue { get; set; }
}
