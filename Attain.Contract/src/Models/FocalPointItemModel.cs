/*
 * Describes one focal point by id and title, with the level span it covers, whether the focal item
 * is included, its degree and display order, and a row version.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Attain.Contract.Models;

public class FocalPointItemModel
{
    public int Id { get; set; }

    public string Title { get; set; }

    public int LevelAbove { get; set; } // [0 ... LevelBelow[
    public int LevelBelow { get; set; } // [LevelAbove ... ~]
    public bool FocalIncluded { get; set; }
    public int Degree { get; set; }
    public int Order { get; set; }

    /// <summary>
    /// SQL Server timestamp
    /// </summary>
    public int Version { get; set; }
}
