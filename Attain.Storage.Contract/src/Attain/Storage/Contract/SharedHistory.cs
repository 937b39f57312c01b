using System.ComponentModel.DataAnnotations;
using Attain.Contract;

namespace Attain.Storage.Contract;

public abstract class SharedHistory : SharedHistory<Guid>
{
}

public abstract class SharedHistory<TIdentity> where TIdentity : struct
{
    /// <summary>
    /// History ID
    /// </summary>
    public int HistoryId { get; set; }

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
    /// ChangeType
    /// </summary>
    public ChangeType ChangeType { get; set; }

    /// <summary>
    /// Hidden
    /// </summary>
    public bool Hidden { get; set; }

    /// <summary>
    /// Version
    /// </summary>
    public int Version { get; set; }

    /// <summary>
    /// RowVersion
    /// </summary>
    [ScaffoldColumn(false)]
    public byte[] RowVersion { get; set; }

    public abstract void SetRecordId(int id);
}

public abstract class SharedLinkHistory : SharedLinkHistory<Guid>
{
}

public abstract class SharedLinkHistory<TIdentity> : SharedHistory<TIdentity> where TIdentity : struct
{
    /// <summary>
    /// ID of link
    /// </summary>
    public int Id { get; set; }

    public override void SetRecordId(int id) => Id = id;
}
