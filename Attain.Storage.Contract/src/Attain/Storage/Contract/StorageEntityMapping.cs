using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.Linq.Expressions;

namespace Attain.Storage.Contract
{
    /// <summary>
    /// Provides a base implementation for configuring the mapping between a .NET entity type and a database table or
    /// entity in a storage context.
    /// </summary>
    /// <remarks>StorageEntityMapping is intended to be used as a base class for entity type configuration in
    /// Entity Framework Core models. It standardizes the configuration of table names, primary keys, properties,
    /// indexes, and relationships, and enforces that all foreign key relationships use no-action delete behavior. Derive
    /// from this class to define custom mappings for entities within a storage context. Instances must specify either a
    /// key expression or key column names, or neither for entities without a primary key. This class is not intended to
    /// be instantiated directly.</remarks>
    /// <typeparam name="TEntityType">The .NET type representing the entity to be mapped. Must be a reference type.</typeparam>
    public abstract class StorageEntityMapping<TEntityType> : IStorageMapping, IEntityTypeConfiguration<TEntityType> where TEntityType : class
    {
        protected readonly string TableName;
        protected readonly string[] KeyColumnNames;
        protected readonly Expression<Func<TEntityType, object>> KeyExpression;

        private EntityTypeBuilder<TEntityType> _builder = null;

        protected abstract void OnConfigure(EntityTypeBuilder<TEntityType> builder);

        protected StorageEntityMapping(string tableName, Expression<Func<TEntityType, object>> keyExpression, params string[] keyColumnNames)
        {
            TableName = tableName ?? throw new ArgumentNullException(nameof(tableName));
            KeyExpression = keyExpression ?? throw new ArgumentNullException(nameof(keyExpression));
            KeyColumnNames = keyColumnNames ?? throw new ArgumentNullException(nameof(keyColumnNames));
        }

        protected StorageEntityMapping(string tableName, params string[] keyColumnNames)
        {
            TableName = tableName ?? throw new ArgumentNullException(nameof(tableName));
            KeyColumnNames = keyColumnNames ?? throw new ArgumentNullException(nameof(keyColumnNames));
        }

        protected StorageEntityMapping(string tableName)
        {
            TableName = tableName ?? throw new ArgumentNullException(nameof(tableName));
        }

        void IEntityTypeConfiguration<TEntityType>.Configure(EntityTypeBuilder<TEntityType> builder)
        {
            _builder = builder;

            builder.ToTable(TableName);

            if (KeyExpression != null)
            {
                builder.HasKey(KeyExpression);
            }
            else if (KeyColumnNames != null)
            {
                builder.HasKey(KeyColumnNames);
            }
            else
            {
                builder.HasNoKey();
            }

            OnConfigure(builder);
        }

        void IStorageMapping.Configure(ModelBuilder builder)
        {
            foreach (var fk in builder.Entity<TEntityType>().Metadata.GetForeignKeys().ToList().Where(fk => fk.DeleteBehavior != DeleteBehavior.NoAction))
            {
                fk.DeleteBehavior = DeleteBehavior.NoAction;
            }

            ((IEntityTypeConfiguration<TEntityType>)this).Configure(builder.Entity<TEntityType>());
        }

        protected PropertyBuilder<T> Property<T>(Expression<Func<TEntityType, T>> expression)
        {
            return _builder.Property(expression);
        }

        protected IndexBuilder<TEntityType> HasIndex(Expression<Func<TEntityType, object>> indexExpression)
        {
            return _builder.HasIndex(indexExpression);
        }

        protected CollectionNavigationBuilder<TEntityType, TRelatedEntity> HasMany<TRelatedEntity>(Expression<Func<TEntityType, IEnumerable<TRelatedEntity>>> navigationExpression) where TRelatedEntity : class
        {
            return _builder.HasMany(navigationExpression);
        }
    }
}
