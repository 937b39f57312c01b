/*
 * Maps REFWhoHistory to REFWho_History, naming its Title and InternalRef columns through the
 * builder argument.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
public class REFWhoHistoryMapping : HistoryMapping<REFWhoHistory>, IAttainStorageMapping
{
    public REFWhoHistoryMapping() : base("REFWho_History") { }

    protected override void OnConfigureHistory(EntityTypeBuilder<REFWhoHistory> builder)
    {
        // Neither column is required or length-limited here, unlike the 100-character InternalRef
        // in REFWhoMapping.
        builder.Property(e => e.Title).HasColumnName("Title");
        builder.Property(e => e.InternalRef).HasColumnName("InternalRef");
    }
}
