/*
 * Reads the DbContext's private _contextDependencies field by reflection to expose its
 * IDbContextDependencies.
 */
using Microsoft.EntityFrameworkCore.Internal;
using System.Reflection;

namespace Microsoft.EntityFrameworkCore
{
    public static class DbContextExtensions
    {
        public static IDbContextDependencies? GetDbContextDependencies(this DbContext dbContext)
        {
            var type = dbContext.GetType();
            // The field is looked up on the context's runtime type as a non-public instance field.
            var contextDependenciesField = type.GetField("_contextDependencies", BindingFlags.NonPublic | BindingFlags.Instance);

            if (contextDependenciesField != null && TryGetValueOfMember(dbContext, out object contextDependencies))
            {
                // A value of another type throws InvalidCastException here.
                return (IDbContextDependencies)contextDependencies;
            }

            // Reached when the field is absent or holds null, so the method never returns null
            // despite its nullable return type.
            throw new InvalidOperationException("Failed to retrieve IDbContextDependencies using Reflection.");
        }

        private static bool TryGetValueOfMember(object obj, out object value)
        {
            var type = obj.GetType();
            var contextDependenciesField = type.GetField("_contextDependencies", BindingFlags.NonPublic | BindingFlags.Instance);
            value = contextDependenciesField?.GetValue(obj);
            return value != null;
        }
    }
}
