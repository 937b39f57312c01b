/*
 * Adds query and change-tracking helpers to DbSet. RemoveIfExists uses BuildExpression to turn
 * each entity's identifier values into an equality predicate, runs one query per entity, and marks
 * any match for deletion; removals take effect only at SaveChanges.
 */
using Microsoft.EntityFrameworkCore.ChangeTracking;
using System.Linq.Expressions;

namespace Microsoft.EntityFrameworkCore
{
    public static class DBSetExtensions
    {
        public static List<TEntity> ToList<TEntity>(this DbSet<TEntity> set, Expression<Func<TEntity, bool>> predicate) where TEntity : class
        {
            if (predicate != null)
                return set.Where(predicate).ToList();
            else
                return set.ToList();
        }

        public static void Modify<TEntity>(this DbSet<TEntity> set, TEntity entity) where TEntity : class
        {
            // Setting the state starts tracking a detached entity and marks all its properties as
            // modified.
            set.Entry(entity).State = EntityState.Modified;
        }

        public static void UpdateIfDetached<TEntity>(this DbSet<TEntity> set, TEntity entity) where TEntity : class
        {
            // A tracked entity keeps its current state; only an untracked one is attached and
            // marked for update.
            if (set.Entry(entity).State == EntityState.Detached)
                set.Update(entity);
        }

        public static IEnumerable<TEntity> RemoveMany<TEntity>(this DbSet<TEntity> set, Expression<Func<TEntity, bool>> predicate, int? take = null) where TEntity : class
        {
            IEnumerable<TEntity> found = set.Where(predicate);

            if (take != null)
                found = found.Take(take.Value);

            // Materializes the query so the same entities are removed and returned, rather than
            // the query running again when the result is enumerated.
            found = found.ToList();

            set.RemoveRange(found);

            return found;
        }

        public static IQueryable<TEntity> WherePropertyNotEquals<TEntity>(this DbSet<TEntity> set, string propertyName, object value) where TEntity : class
        {
            var x = Expression.Parameter(typeof(TEntity), "x");

            var propEx = Expression.Property(x, propertyName);
            // The constant takes the runtime type of value, which must match the property's type
            // for NotEqual to build.
            var valEx = Expression.Constant(value);
            var neq = Expression.NotEqual(propEx, valEx);

            var filterEx = Expression.Lambda<Func<TEntity, bool>>(neq, x);

            return set.Where(filterEx);
        }

        public static void RemoveIfExists<TEntity>(this DbSet<TEntity> set, Expression<Func<TEntity, object>> identifierExpression, params TEntity[] entities) where TEntity : class
        {
            Func<Expression, BinaryExpression, Expression>? func = null;

            ParameterExpression parameter = Expression.Parameter(typeof(TEntity));

            // We need to build a predicate that can find a single matching record in our data store
            foreach (TEntity entity in entities)
            {
                Expression predicate = BuildExpression(identifierExpression, ref func, parameter, entity);
                // SingleOrDefault throws if more than one row matches, so the identifier must be
                // unique.
                TEntity existing = set.SingleOrDefault(Expression.Lambda<Func<TEntity, bool>>(predicate, parameter));

                if (existing != null)
                    set.Remove(existing);
            }
        }

        /// <summary>
        /// Each identifier member must be a direct property, since pi.Single() throws for a longer
        /// chain. For e =&gt; new { e.A, e.B } the result is p.A == a AndAlso p.B == b, with a and
        /// b read from the entity.
        /// </summary>
        private static Expression BuildExpression<TEntity>(Expression<Func<TEntity, object>> identifierExpression, ref Func<Expression, BinaryExpression, Expression>? func, ParameterExpression parameter, TEntity entity) where TEntity : class
        {
            // Creates a list of BinaryExpressions from each field in the Identifier
            var members = identifierExpression.GetSimplePropertyAccessList()
                .Select(pi => Expression.Equal(Expression.Property(parameter, pi.Single()), Expression.Constant(pi.Last().GetValue(entity, null), type: pi.Last().PropertyType)));

            Expression? current = null;

            // Combine the previous expression with the current one, using the AndAlso operator
            func ??= (current, predicate) => current == null ? predicate : Expression.AndAlso(current, predicate);
            // Seeding with null makes the first equality the start of the chain; func is built
            // once and reused for later entities through ref.
            return members.Aggregate(current, func);
        }
    }
}
