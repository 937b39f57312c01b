/*
 * Declares the REFSupportCategoryHistory record and maps it through the history base mapping with
 * DbItems.REFSupportCategory_History. The record's SetRecordId override stores the given id in Id,
 * and the mapping adds InternalRef and Title columns.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

/// <summary>
/// History record for support categories; OnConfigureHistory below does not configure Id, so its
/// column setup comes from elsewhere or from EF Core conventions.
/// </summary>
public class REFSupportCategoryHistory : History
{
    public int Id { get; set; }
    public string InternalRef { get; set; }
    public string Title { get; set; }

    /// <summary>
    /// Overrides History.SetRecordId by writing id straight into Id, with no check on its value.
    /// </summary>
    public override void SetRecordId(int id)
    {
        Id = id;
    }
}

[StorageExport(typeof(IAttainStorageMapping))]
public class REFSupportCategoryHistoryMapping: HistoryMapping<REFSupportCategoryHistory>, IAttainStorageMapping
{
    public REFSupportCategoryHistoryMapping() : base(DbItems.REFSupportCategory_History) { }

    protected override void OnConfigureHistory(EntityTypeBuilder<REFSupportCategoryHistory> builder)
    {
        builder.Property(e => e.InternalRef).HasColumnName(nameof(REFSupportCategoryHistory.InternalRef));
        builder.Property(e => e.Title).HasColumnName(nameof(REFSupportCategoryHistory.Title));
    }
}
