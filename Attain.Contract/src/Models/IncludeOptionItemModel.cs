using System;
using System.ComponentModel.DataAnnotations;

namespace Attain.Contract.Models;

/// <summary>
/// Use Filter* Models when it's not needed anymore.
/// </summary>
[Obsolete("Use Filter* Models when it's not needed anymore.")]
public class IncludeOptionItemModel
{
    public int Id { get; set; }

    public string Title { get; set; }

    public int Version { get; set; }

    public bool BuiltIn { get; set; }
}
