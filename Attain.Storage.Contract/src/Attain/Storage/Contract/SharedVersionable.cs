/*
 * Base type for versioned entities. It holds the creation and modification audit fields, a version
 * number and a row version, and its identity value type defaults to Guid.
 */
using System.ComponentModel.DataAnnotations;

namespace Attain.Storage.Contract;

public abstract class SharedVersionable : SharedVersionable<Guid>
{
}

/// <summary>
/// TIdentity is constrained to a value type, so CreatedBy and ModifiedBy cannot be null; Version is
/// hidden from generated display fields and RowVersion from scaffolding.
/// </summary>
public abstract class SharedVersionable<TIdentity> where TIdentity : struct
{
    /// <summary>
    /// CreatedAt
    /// </summary>
    [DisplayFormat(DataFormatString = "{0:yyyy-MM-dd HH:mm:ss}", ApplyFormatInEditMode = true)]
    [Display(Name = "Created At")]
    public DateTime CreatedAt { get; set; }

    /// <summary>
    /// CreatedBy
    /// </summary>
    public TIdentity CreatedBy { get; set; }

    /// <summary>
    /// ModifiedAt
    /// </summary>
    [DisplayFormat(DataFormatString = "{0:yyyy-MM-dd HH:mm:ss}", ApplyFormatInEditMode = true)]
    [Display(Name = "Modified At")]
    public DateTime ModifiedAt { get; set; }

    /// <summary>
    /// ModifiedBy
    /// </summary>
    public TIdentity ModifiedBy { get; set; }

    /// <summary>
    /// Proxy User
    /// </summary>
    public int? ProxyId { get; set; }

    /// <summary>
    /// Version
    /// </summary>
    [Display(AutoGenerateField = false)]
    public int Version { get; set; }

    /// <summary>
    /// RowVersion
    /// </summary>
    [ScaffoldColumn(false)]
    public byte[] RowVersion { get; set; }
}
