/*
 * Extends the shared history mapping with a required link Id column for SharedLinkHistory
 * entities.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Contract;

public abstract class SharedLinkHistoryMapping<THistoryType> : SharedLinkHistoryMapping<THistoryType, Guid> where THistoryType : SharedLinkHistory<Guid>, new()
{
    public SharedLinkHistoryMapping(string tableName) : base(tableName)
    {
    }
}

public abstract class SharedLinkHistoryMapping<THistoryType, TIdentity> : SharedHistoryMapping<THistoryType, TIdentity>
    where THistoryType : SharedLinkHistory<TIdentity>, new()
    where TIdentity : struct
{
    public SharedLinkHistoryMapping(string tableName) : base(tableName)
    {
    }

    protected override void OnConfigure(EntityTypeBuilder<THistoryType> builder)
    {
        // Calling the base first maps the shared audit and concurrency columns before the link Id
        // is added; without it those columns would not be configured for this type.
        base.OnConfigure(builder);
        builder.Property(e => e.Id).HasColumnName(nameof(SharedLinkHistory.Id)).IsRequired();
    }
}
