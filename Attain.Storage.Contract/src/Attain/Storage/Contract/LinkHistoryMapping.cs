using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.Linq.Expressions;

namespace Attain.Storage.Contract
{
    /// <summary>
    /// Provides a base class for mapping link history entities to a relational database table using Entity Framework
    /// Core.
    /// </summary>
    /// <typeparam name="THistoryType">The type representing the link history entity. Must derive from LinkHistory.</typeparam>
    public abstract class LinkHistoryMapping<THistoryType> : StorageEntityMapping<THistoryType> where THistoryType : LinkHistory
    {
        /// <summary>
        /// Configures the history tracking behavior for the specified entity type in the data model.
        /// </summary>
        /// <remarks>Override this method in derived classes to apply entity-specific history tracking
        /// settings. This method is called automatically during model creation and is not intended to be called
        /// directly.</remarks>
        /// <param name="builder">The builder used to configure history tracking and mapping for the entity type.</param>
        protected abstract void OnConfigureLinkHistory(EntityTypeBuilder<THistoryType> builder);

        /// <summary>
        /// Initializes a new instance of the LinkHistoryMapping class using the specified table name.
        /// </summary>
        /// <param name="tableName">The name of the database table that stores the history data. Cannot be null or empty.</param>
        public LinkHistoryMapping(string tableName) : base(tableName, h => h.HistoryId)
        {
        }

        /// <summary>
        /// Initializes a new instance of the LinkHistoryMapping class using the specified table name, property
        /// expression, and key column names.
        /// </summary>
        /// <param name="tableName">The name of the database table that stores the link history records.</param>
        /// <param name="keyExpression">An expression that specifies the property or properties to be used as the primary key for the entity.</param>
        /// <param name="keyColumnNames">The names of the database columns that make up the primary key.</param>
        public LinkHistoryMapping(string tableName, Expression<Func<THistoryType, object>> keyExpression, params string[] keyColumnNames) : base(tableName, keyExpression, keyColumnNames)
        {
        }

        /// <summary>
        /// Configures the mapping of history entity properties to database columns for the specified entity type.
        /// </summary>
        /// <param name="builder">The builder used to define the schema and property mappings for the history entity.</param>
        protected sealed override void OnConfigure(EntityTypeBuilder<THistoryType> builder)
        {
            OnConfigureLinkHistory(builder);

            builder.Property(e => e.Id).HasColumnName("Id").IsRequired();
        }
    }
}
