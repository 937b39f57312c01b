/*
 * Configures the EF Core columns that every SharedHistory entity shares, with HistoryId passed to
 * the base mapping as the key. Subclasses extend OnConfigure and call it to get these columns.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Contract;

/// <summary>
/// Fixes the identity type to Guid; unlike the two-parameter form, this class is not abstract.
/// </summary>
public class SharedHistoryMapping<THistoryType> : SharedHistoryMapping<THistoryType, Guid>
    where THistoryType : SharedHistory<Guid>, new()
{
    public SharedHistoryMapping(string tableName) : base(tableName)
    {
    }
}

public abstract class SharedHistoryMapping<THistoryType, TIdentity> : EntityMapping<THistoryType>
    where THistoryType : SharedHistory<TIdentity>, new()
    where TIdentity : struct
{
    public SharedHistoryMapping(string tableName) : base(tableName, h => h.HistoryId)
    {
    }

    protected override void OnConfigure(EntityTypeBuilder<THistoryType> builder)
    {
        // Column names come from nameof on the Guid closed type, which yields only the property
        // name, so they are the same for any TIdentity.
        builder.Property(e => e.CreatedAt).HasColumnType("datetime2").HasColumnName(nameof(SharedHistory.CreatedAt)).IsRequired();
        builder.Property(e => e.ModifiedAt).HasColumnType("datetime2").HasColumnName(nameof(SharedHistory.ModifiedAt)).IsRequired();
        builder.Property(e => e.CreatedBy).HasColumnName(nameof(SharedHistory.CreatedBy)).IsRequired();
        builder.Property(e => e.ModifiedBy).HasColumnName(nameof(SharedHistory.ModifiedBy)).IsRequired();
        // Not marked required, in line with its nullable int property.
        builder.Property(e => e.ProxyId).HasColumnName(nameof(SharedHistory.ProxyId));
        builder.Property(e => e.ChangeType).HasColumnName(nameof(SharedHistory.ChangeType)).IsRequired();
        builder.Property(e => e.Hidden).HasColumnName(nameof(SharedHistory.Hidden)).IsRequired();
        builder.Property(e => e.Version).HasColumnName(nameof(SharedHistory.Version)).IsRequired();
        // RowVersion is a database-generated row version that serves as the optimistic concurrency
        // token.
        builder.Property(e => e.RowVersion).HasColumnType("timestamp").HasColumnName(nameof(SharedHistory.RowVersion)).IsConcurrencyToken().IsRowVersion();
    }
}
