/*
 * Maps REFTypeToStatusHistory to REFTypeToStatus_History through the link-history base and names
 * its TypeId and StatusId columns.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
public class REFTypeToStatusHistoryMapping : LinkHistoryMapping<REFTypeToStatusHistory>, IAttainStorageMapping
{
    public REFTypeToStatusHistoryMapping() : base("REFTypeToStatus_History") { }

    protected override void OnConfigureLinkHistory(EntityTypeBuilder<REFTypeToStatusHistory> builder)
    {
        // Neither column is required here and no index is declared, so this mapping leaves a pair
        // free to appear in many rows.
        Property(e => e.TypeId).HasColumnName("TypeId");
        Property(e => e.StatusId).HasColumnName("StatusId");
    }
}
