/*
 * Maps SYSUpdateHistory onto the "__UpdateHistory" table. The constructor hands the table name and
 * the Id key selector to EntityMapping, and OnConfigure gives each other property a column of its
 * own name, with Time marked required.
 */
using Attain.Module.Help.Storage.Entities;
using Attain.Storage.Contract;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Module.Help.Storage.Mappings;

/// <summary>
/// EF mapping of <see cref="SYSUpdateHistory"/>, the "__UpdateHistory" table of the Help database.
/// </summary>
[StorageExport(typeof(IHelpStorageMapping))]
public class SYSUpdateHistoryMapping : EntityMapping<SYSUpdateHistory>, IHelpStorageMapping
{
    public SYSUpdateHistoryMapping() : base("__UpdateHistory", e => e.Id)
    {
    }

    protected override void OnConfigure(EntityTypeBuilder<SYSUpdateHistory> builder)
    {
        // Column names come from nameof, so renaming a property also renames its column in the
        // model.
        builder.Property(e => e.UpdateVersion).HasColumnName(nameof(SYSUpdateHistory.UpdateVersion));
        builder.Property(e => e.Time).HasColumnName(nameof(SYSUpdateHistory.Time)).IsRequired();
        builder.Property(e => e.UpdateControlColumn).HasColumnName(nameof(SYSUpdateHistory.UpdateControlColumn));
    }
}
