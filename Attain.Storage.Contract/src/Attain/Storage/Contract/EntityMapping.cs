using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.Linq.Expressions;

namespace Attain.Storage.Contract
{
    /// <summary>
    /// Provides a base class for configuring the mapping between a .NET type and a database table or entity.
    /// </summary>
    /// <typeparam name="TEntityType">The .NET type representing the entity to be mapped. Must be a reference type.</typeparam>
    public abstract class EntityMapping<TEntityType> : StorageEntityMapping<TEntityType> where TEntityType : class
    {
        /// <summary>
        /// Initializes a new instance of the EntityMapping class using the entity type name as the table name, the
        /// specified key expression and primary key column names.
        /// </summary>
        /// <param name="keyExpression">An expression that specifies the property or properties of the entity to be used as the primary key. Cannot be null.</param>
        /// <param name="keyColumnNames">The names of the columns in the database that make up the primary key, in order.</param>
        protected EntityMapping(Expression<Func<TEntityType, object>> keyExpression, params string[] keyColumnNames) : base(typeof(TEntityType).Name, keyExpression, keyColumnNames)
        {
        }

        /// <summary>
        /// Initializes a new instance of the EntityMapping class using the specified table name, primary key
        /// expression, and primary key column names.
        /// </summary>
        /// <param name="tableName">The name of the table in the database that corresponds to the entity type.</param>
        /// <param name="keyExpression">An expression that identifies the property or properties of the entity to be used as the primary key.</param>
        /// <param name="keyColumnNames">The names of the columns in the database that make up the primary key, in order.</param>
        protected EntityMapping(string tableName, Expression<Func<TEntityType, object>> keyExpression, params string[] keyColumnNames) : base(tableName, keyExpression, keyColumnNames)
        {
        }

        /// <summary>
        /// Initializes a new instance of the EntityMapping class using the specified table name.
        /// </summary>
        /// <param name="tableName">The name of the database table that the entity represents. Cannot be null.</param>
        protected EntityMapping(string tableName) : base(tableName)
        {
        }
    }
}
