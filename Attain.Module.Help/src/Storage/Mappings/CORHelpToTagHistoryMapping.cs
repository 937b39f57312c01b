/*
 * Maps the history of links between articles and tags to the CORHelpToTag_History table. All
 * column setup comes from the shared link-history base mapping.
 */
using Attain.Module.Help.Storage.Entities;
using Attain.Storage.Contract;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Module.Help.Storage.Mappings;

[StorageExport(typeof(IHelpStorageMapping))]
public class CORHelpToTagHistoryMapping : SharedLinkHistoryMapping<CORHelpToTagHistory>, IHelpStorageMapping
{
    public CORHelpToTagHistoryMapping() : base("CORHelpToTag_History")
    {
    }

    /// <summary>
    /// Only runs the base configuration; no link-specific columns are added here.
    /// </summary>
    protected override void OnConfigure(EntityTypeBuilder<CORHelpToTagHistory> builder)
    {
        base.OnConfigure(builder);
    }
}
