/*
 * Mapping base for Versionable entities that lets a subclass configure its own columns first. It
 * then maps the shared audit, version and row-version columns the same way for each such entity.
 * Constructors choose the table name and key, defaulting to a table named after the entity type
 * and keyed on Id.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System;
using System.Linq.Expressions;

namespace Attain.Storage.Contract
{
    public abstract class VersionableMapping<TVersionableType> : StorageEntityMapping<TVersionableType>, IStorageMapping
        where TVersionableType: Versionable
    {
        protected abstract void OnConfigureVersionable(EntityTypeBuilder<TVersionableType> builder);
        /// <summary>
        /// For example, an entity type Order maps to table Order keyed on Id.
        /// </summary>
        public VersionableMapping() : this(typeof(TVersionableType).Name, e => e.Id) { }
        public VersionableMapping(Expression<Func<TVersionableType, object>> keyExpression, string keyColumnName) : this(typeof(TVersionableType).Name, keyExpression, keyColumnName) { }
        public VersionableMapping(Expression<Func<TVersionableType, object>> keyExpression, params string[] keyColumnNames) : this(typeof(TVersionableType).Name, keyExpression, keyColumnNames) { }
        public VersionableMapping(string tableName, Expression<Func<TVersionableType, object>> keyExpression, string keyColumnName) : base(tableName, keyExpression, keyColumnName) { }
        public VersionableMapping(string tableName, Expression<Func<TVersionableType, object>> keyExpression, params string[] keyColumnNames) : base(tableName, keyExpression, keyColumnNames) { }
        public VersionableMapping(string tableName) : base(tableName) { }
        /// <summary>
        /// Sealed so each subclass keeps the shared columns; subclass settings go in
        /// OnConfigureVersionable, which runs first.
        /// </summary>
        protected sealed override void OnConfigure(EntityTypeBuilder<TVersionableType> builder)
        {
            OnConfigureVersionable(builder);
            // Both timestamps are required datetime2 columns.
            Property(x => x.CreatedAt)
                .HasColumnName("CreatedAt")
                .HasColumnType("datetime2")
                .IsRequired();
            Property(x => x.ModifiedAt)
                .HasColumnName("ModifiedAt")
                .HasColumnType("datetime2")
                .IsRequired();
            Property(x => x.CreatedBy)
                .HasColumnName("CreatedBy")
                .IsRequired();
            Property(x => x.ModifiedBy)
                .HasColumnName("ModifiedBy")
                .IsRequired();
            Property(x => x.ProxyId)
                .HasColumnName("ProxyId");
            Property(x => x.Version)
                .HasColumnName("Version")
                .IsRequired();
            // RowVersion is a rowversion column maintained by the database and used as a
            // concurrency token, so a save fails when the row changed after it was loaded.
            Property(x => x.RowVersion)
                .HasColumnName("RowVersion")
                .HasColumnType("rowversion")
                .IsConcurrencyToken()
                .IsRowVersion();
        }
    }
}
