/*
 * Describes a focal range: its level span, flags for focal inclusion, built-in status and
 * visibility, a display order, and the points in it, carried both as an id array and as full point
 * models.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Attain.Contract.Models;

public class FocalRangeItemModel
{
    public int Id { get; set; }

    public string Title { get; set; }

    /// <summary>
    /// SQL Server timestamp
    /// </summary>
    public int Version { get; set; }

    public int Level { get; set; } // [0 ... LevelBelow[
    public int LevelAbove { get; set; } // [0 ... LevelBelow[
    public int LevelBelow { get; set; } // [LevelAbove ... ~]
    public bool FocalIncluded { get; set; }
    public bool BuiltIn { get; set; }
    public int Order { get; set; }
    public int[] PointIds { get; set; }
    public ICollection<FocalPointItemModel> Points { get; set; }
    public bool Visible { get; set; }
}
