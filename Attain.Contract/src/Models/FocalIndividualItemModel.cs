using System;

namespace Attain.Contract.Models;

/// <summary>
/// Use Filter* Models when it's not needed anymore.
/// </summary>
[Obsolete("Use Filter* Models when it's not needed anymore.")]
public class FocalIndividualItemModel
{
    public int Id { get; set; }

    public string Title { get; set; }

    public StaItemModel Status { get; set; }

    /// <summary>
    /// SQL Server timestamp
    /// </summary>
    public int Version { get; set; }
}
