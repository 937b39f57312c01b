/*
 * Maps the audit, version and row-version columns of SharedVersionable entities with EF Core. The
 * constructors choose the table name and key passed to EntityMapping. Without a table name, the
 * entity type's simple name is used. The key expression and its optional column name can be left
 * out entirely. The Guid overload only forwards each constructor.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Contract;

public abstract class SharedVersionableMapping<TVersionableType> : SharedVersionableMapping<TVersionableType, Guid>
    where TVersionableType : SharedVersionable<Guid>
{
    public SharedVersionableMapping(Expression<Func<TVersionableType, object>> keyExpression, string? keyColumnName = null) :
        base(typeof(TVersionableType).Name, keyExpression, keyColumnName)
    {
    }

    public SharedVersionableMapping(string tableName, Expression<Func<TVersionableType, object>> keyExpression, string? keyColumnName = null) :
        base(tableName, keyExpression, keyColumnName)
    {
    }

    public SharedVersionableMapping(string tableName) : base(tableName)
    {
    }
}

public abstract class SharedVersionableMapping<TVersionableType, TIdentity> : EntityMapping<TVersionableType>
    where TVersionableType : SharedVersionable<TIdentity> where TIdentity : struct
{
    /// <summary>
    /// Chains to this class's table-name constructor rather than to the base, so both routes reach
    /// EntityMapping the same way.
    /// </summary>
    public SharedVersionableMapping(Expression<Func<TVersionableType, object>> keyExpression, string? keyColumnName = null) :
        this(typeof(TVersionableType).Name, keyExpression, keyColumnName)
    {
    }

    public SharedVersionableMapping(string tableName, Expression<Func<TVersionableType, object>> keyExpression, string? keyColumnName = null) :
        base(tableName, keyExpression, keyColumnName)
    {
    }

    public SharedVersionableMapping(string tableName) : base(tableName)
    {
    }

    /// <summary>
    /// Maps the same columns as the history mapping except ChangeType and Hidden; the key is set
    /// through the constructor, not here.
    /// </summary>
    protected override void OnConfigure(EntityTypeBuilder<TVersionableType> builder)
    {
        builder.Property(e => e.CreatedAt).HasColumnType("datetime2").HasColumnName(nameof(SharedVersionable.CreatedAt)).IsRequired();
        builder.Property(e => e.ModifiedAt).HasColumnType("datetime2").HasColumnName(nameof(SharedVersionable.ModifiedAt)).IsRequired();
        builder.Property(e => e.CreatedBy).HasColumnName(nameof(SharedVersionable.CreatedBy)).IsRequired();
        builder.Property(e => e.ModifiedBy).HasColumnName(nameof(SharedVersionable.ModifiedBy)).IsRequired();
        builder.Property(e => e.ProxyId).HasColumnName(nameof(SharedVersionable.ProxyId));
        builder.Property(e => e.Version).HasColumnName(nameof(SharedVersionable.Version)).IsRequired();
        builder.Property(e => e.RowVersion).HasColumnType("timestamp").HasColumnName(nameof(SharedVersionable.RowVersion)).IsConcurrencyToken().IsRowVersion();
    }
}
