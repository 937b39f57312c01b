using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.Linq.Expressions;

namespace Attain.Storage.Contract
{
    /// <summary>
    /// Provides a base class for mapping history entities to a storage table with support for tracking change metadata
    /// and concurrency.
    /// </summary>
    /// <remarks>The HistoryMapping class standardizes the configuration of columns commonly used to record
    /// entity history, including creation and modification timestamps, user identifiers, change type, and concurrency
    /// tokens. Derived classes must implement the OnConfigureHistory method to specify additional properties or
    /// customizations for their specific history tables. This class is typically used when working with Entity
    /// Framework Core, but can be extended to other storage mechanisms that require similar mapping
    /// behavior.</remarks>
    /// <typeparam name="THistoryType">The type representing the history entity to be mapped. Must derive from History.</typeparam>
    public abstract class HistoryMapping<THistoryType> : StorageEntityMapping<THistoryType> where THistoryType : History
    {
        /// <summary>
        /// Configures the history entity type mapping for the specified entity type builder.
        /// </summary>
        /// <remarks>Override this method in derived classes to define the base mapping for history tables
        /// corresponding to TEntityType. This method is called automatically during model configuration and should not
        /// be called directly.</remarks>
        /// <param name="builder">The builder used to define the table name for the history entity type.</param>
        protected abstract void OnConfigureHistory(EntityTypeBuilder<THistoryType> builder);

        /// <summary>
        /// Initializes a new instance of the HistoryMapping class using the specified table name.
        /// </summary>
        /// <param name="tableName">The name of the database table that the history mapping represents. Cannot be null or empty.</param>
        public HistoryMapping(string tableName) : base(tableName, h => h.HistoryId)
        {
        }

        /// <summary>
        /// Configures the columns and mapping for the history entity type.
        /// </summary>
        /// <param name="builder">The builder used to configure the mapping of the history entity type, including setting up column names and
        /// properties.</param>
        protected sealed override void OnConfigure(EntityTypeBuilder<THistoryType> builder)
        {
            OnConfigureHistory(builder);

            Property(e => e.CreatedAt).HasColumnName("CreatedAt").HasColumnType("datetime2").IsRequired();
            Property(e => e.ModifiedAt).HasColumnName("ModifiedAt").HasColumnType("datetime2").IsRequired();
            Property(e => e.CreatedBy).HasColumnName("CreatedBy").IsRequired();
            Property(e => e.ModifiedBy).HasColumnName("ModifiedBy").IsRequired();
            Property(e => e.ProxyId).HasColumnName("ProxyId");
            Property(e => e.ChangeType).HasColumnName("ChangeType").IsRequired();
            Property(e => e.Hidden).HasColumnName("Hidden").IsRequired();
            Property(e => e.Version).HasColumnName("Version").IsRequired();
            Property(e => e.RowVersion).HasColumnName("RowVersion").HasColumnType("rowversion").IsConcurrencyToken().IsRowVersion();
        }
    }
}
