/*
 * Maps REFTypeToLinkTypeHistory to REFTypeToLinkType_History through the link-history base. It
 * names the same TypeId, LinkTypeId and Default columns that REFTypeToLinkTypeMapping requires.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
public class REFTypeToLinkTypeHistoryMapping : LinkHistoryMapping<REFTypeToLinkTypeHistory>, IAttainStorageMapping
{
    public REFTypeToLinkTypeHistoryMapping() : base("REFTypeToLinkType_History") { }

    protected override void OnConfigureLinkHistory(EntityTypeBuilder<REFTypeToLinkTypeHistory> builder)
    {
        // No index is declared here, so this mapping does not stop a TypeId and LinkTypeId pair
        // from repeating.
        Property(e => e.TypeId).HasColumnName("TypeId");
        Property(e => e.LinkTypeId).HasColumnName("LinkTypeId");
        Property(e => e.Default).HasColumnName("Default");
    }
}
