using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.Linq.Expressions;

namespace Attain.Storage.Contract
{
    /// <summary>
    /// Provides a base class for configuring the mapping of evidence entities to database tables using Entity Framework
    /// Core.
    /// </summary>
    /// <remarks>The EvidenceMapping class is typically used to define how evidence entities are mapped to
    /// table structures, including keys, column names, and index configurations. Derived classes must implement the
    /// OnConfigureEvidence method to specify entity-specific mapping details. This abstraction helps standardize and
    /// centralize mapping logic for evidence-related entities in data access layers.</remarks>
    /// <typeparam name="TEvidenceType">The type representing the evidence entity to be mapped. Must derive from Evidence.</typeparam>
    public abstract class EvidenceMapping<TEvidenceType> : StorageEntityMapping<TEvidenceType> where TEvidenceType : Evidence
    {
        /// <summary>
        /// Configures the properties and relationship mappings specific to the evidence entity.
        /// </summary>
        /// <remarks>Override this method in derived classes to define additional property mappings or
        /// relationships that are unique to the specific evidence entity type. This method is called automatically
        /// during model creation and should not be called directly.</remarks>
        /// <param name="builder">The builder used to configure the mapping for the evidence entity type.</param>
        protected abstract void OnConfigureEvidence(EntityTypeBuilder<TEvidenceType> builder);

        /// <summary>
        /// Initializes a new instance of the EvidenceMapping class using the type name as the table name.
        /// </summary>
        protected EvidenceMapping() : this(typeof(TEvidenceType).Name, e => e.Id)
        {
        }

        /// <summary>
        /// Initializes a new instance of the EvidenceMapping class using the specified table name and assumes a single
        /// key column named "Id".
        /// </summary>
        /// <param name="tableName">The name of the database table to which the evidence is mapped. Cannot be null or empty.</param>
        protected EvidenceMapping(string tableName) : base(tableName, "Id")
        {
        }

        protected EvidenceMapping(string tableName, Expression<Func<TEvidenceType, object>> keyExpression, params string[] keyColumnNames) : base(tableName, keyExpression, keyColumnNames)
        {
        }

        /// <summary>
        /// Configures the entity type mapping and property constraints for evidence entities.
        /// </summary>
        /// <param name="builder">The builder used to configure the entity type mapping and property constraints for evidence entities.</param>
        protected sealed override void OnConfigure(EntityTypeBuilder<TEvidenceType> builder)
        {
            OnConfigureEvidence(builder);

            builder.Property(e => e.RemoteAddress).HasColumnName("RemoteAddress")
                .HasMaxLength(45)
                .IsRequired();

            builder.Property(e => e.UserAgent).HasColumnName("UserAgent")
                .HasMaxLength(1024);

            builder.Property(e => e.Time).HasColumnName("Time")
                .IsRequired();

            builder.Property(e => e.AccountId).HasColumnName("AccountId");

            builder.Property(e => e.ProxyId).HasColumnName("ProxyId");
        }
    }
}
