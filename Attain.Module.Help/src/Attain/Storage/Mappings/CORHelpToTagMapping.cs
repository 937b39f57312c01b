/*
 * Exported as an IHelpStorageMapping, this class gives EF Core the table name and key for
 * help-to-tag link rows. It then adds a unique index, so each help/tag pair can be stored at most
 * once.
 */
using Attain.Module.Help.Storage;
using Attain.Module.Help.Storage.Entities;
using Attain.Storage.Contract;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Storage.Mappings;

/// <summary>
/// EF mapping for the CORHelpToTag <b>link</b> entity
/// (<see cref="CORHelpToTag"/>): its table, primary key and a unique
/// (HelpId, TagId) index.
/// </summary>
[Export(typeof(IHelpStorageMapping))]
public class CORHelpToTagMapping : SharedVersionableMapping<CORHelpToTag>, IHelpStorageMapping
{
    public CORHelpToTagMapping() : base("CORHelpToTag", e => e.Id) { }

    protected override void OnConfigure(Microsoft.EntityFrameworkCore.Metadata.Builders.EntityTypeBuilder<CORHelpToTag> builder)
    {
        // The base configuration is applied first, and the index is then added on top of it.
        base.OnConfigure(builder);
        // A second row with the same HelpId and TagId is rejected by the database rather than
        // stored as a duplicate link.
        builder.HasIndex(e => new { e.HelpId, e.TagId })
               .HasDatabaseName("IX_HelpToTagLink")
               .IsUnique()
               ;
    }
}
