/*
 * An indicator with a title, an optional date, a status, a Removable flag and creation details; a
 * null Date means no date is set.
 */
using System;

namespace Attain.Contract.Models;

public class IndicatorItemModel
{
    public int Id { get; set; }

    public string InternalId { get; set; }

    public string Title { get; set; }

    public DateTime? Date { get; set; }

    public StaItemModel Status { get; set; }

    public bool Removable { get; set; }

    public DateTime CreatedAt { get; set; }

    public string CreatedBy { get; set; }
}
