/*
 * Seed helpers for an EF Core DbSet that find rows by an identifier lambda instead of by primary
 * key. The lambda is either one property or an anonymous type of properties. Each public method
 * turns it into an equality predicate, built from a seed entity's own values or from a separate
 * key object. It then adds, updates or removes the matching tracked entities. Nothing is saved
 * here; the caller's SaveChanges writes the changes.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace Attain.Storage.Contract
{
    public static class DbSetSeedExtensions
    {
        /// <summary>
        /// Adds the entity only when no stored row matches its identifier values. Any is translated
        /// to a database query, so entities added earlier in the same unsaved batch are not seen by
        /// the check.
        /// </summary>
        public static void AddIfNotExists<TEntity>(this DbSet<TEntity> set, Expression<Func<TEntity, object>> identifierExpression, TEntity entity)
            where TEntity : class
        {
            var exists = BuildEntityPredicate(identifierExpression, entity);

            if (!set.Any(exists))
                set.Add(entity);
        }


        /// <summary>
        /// Runs update on each row that matches the key. The query tracks its results, so the edits
        /// are written on the next save. If nothing matches, update is never called.
        /// </summary>
        public static void UpdateIfExists<TEntity>(this DbSet<TEntity> set, Expression<Func<TEntity, object>> identifierExpression, object key, Action<TEntity> update)
            where TEntity : class
        {
            var predicate = BuildKeyPredicate(identifierExpression, key);

            foreach (var entity in set.Where(predicate))
                update(entity);
        }

        /// <summary>
        /// Marks each row that matches the key as deleted; zero matches does nothing.
        /// </summary>
        public static void RemoveIfExists<TEntity>(this DbSet<TEntity> set, Expression<Func<TEntity, object>> identifierExpression, object key)
            where TEntity : class
        {
            var predicate = BuildKeyPredicate(identifierExpression, key);

            foreach (var entity in set.Where(predicate))
                set.Remove(entity);
        }

        /// <summary>
        /// Works like UpdateIfExists but only touches rows whose CreatedAt still equals ModifiedAt,
        /// so rows changed since creation keep their values. Throws before querying when TEntity is
        /// not a Versionable.
        /// </summary>
        public static void UpdateDefaults<TEntity>(this DbSet<TEntity> set, Expression<Func<TEntity, object>> identifierExpression, object key , Action<TEntity> update)
            where TEntity : class
        {
            if (!typeof(Versionable).IsAssignableFrom(typeof(TEntity)))
            {
                throw new InvalidOperationException(
                    $"Cannot update defaults for '{typeof(TEntity).Name}' because it does not derive from '{nameof(Versionable)}'.");
            }
            var predicate = BuildKeyPredicate(identifierExpression, key);

            foreach (var entity in set.Where(predicate))
            {
                // The cast goes through object because a type parameter cannot be cast straight to
                // an unrelated class type.
                var versionable = (Versionable)(object)entity;
                if (versionable.CreatedAt == versionable.ModifiedAt)
                {
                    update(entity);
                }
            }
        }

        /// <summary>
        /// Builds x =&gt; identifier == values read from entity. The identifier lambda's own
        /// parameter is reused so its member expressions stay bound in the new lambda.
        /// </summary>
        private static Expression<Func<TEntity, bool>> BuildEntityPredicate<TEntity>(Expression<Func<TEntity, object>> identifierExpression, TEntity entity) 
        {
            var param = identifierExpression.Parameters[0];

            var body = UnwrapUnary(identifierExpression.Body);

            switch (body)
            {
                case MemberExpression singleMember:
                    {
                        // get the key value from the entity
                        var value = GetMemberValue(singleMember, entity);

                        var predicateBody = Expression.Equal(
                            singleMember,
                            Expression.Constant(value, singleMember.Type));

                        return Expression.Lambda<Func<TEntity, bool>>(predicateBody, param);
                    }

                // This case handles an anonymous type such as x => new { x.TenantId, x.Code }.
                // Each argument must be a plain member access or Cast throws. The equalities are
                // joined with AndAlso, giving x.TenantId == 3 && x.Code == "A" for an entity
                // holding 3 and "A".
                case NewExpression compositeNew:
                    {
                        var equals = compositeNew.Arguments
                            .Cast<MemberExpression>()
                            .Select(arg =>
                                 {

                                     var value = GetMemberValue(arg, entity);

                                     return (Expression)Expression.Equal(
                                         arg,
                                         Expression.Constant(value, arg.Type));
                                 })
                            .ToList();

                        // Aggregate without a seed throws on an empty list, so an anonymous type
                        // with no members fails here.
                        var predicateBody = equals.Aggregate(Expression.AndAlso);

                        return Expression.Lambda<Func<TEntity, bool>>(predicateBody, param);
                    }

                default:
                    throw new InvalidOperationException(
                        $"Unsupported identifier expression body type: '{identifierExpression.Body.GetType().Name}'.");
            }
        }

        /// <summary>
        /// Handles the same lambda shapes as BuildEntityPredicate, but the values come from key
        /// rather than from an entity.
        /// </summary>
        private static Expression<Func<TEntity, bool>> BuildKeyPredicate<TEntity>(Expression<Func<TEntity, object>> identifierExpression, object key)
        {
            var param = identifierExpression.Parameters[0];

            // unwrap "object x => x.Member" conversions
            var body = UnwrapUnary(identifierExpression.Body);

            switch (body)
            {
                // A single member uses key itself as the value, converted to the member type; for
                // example, key 5L against an int property becomes 5.
                case MemberExpression single:
                    {
                        var value = ConvertKey(key, single.Type);

                        var predicateBody = Expression.Equal(
                            single,
                            Expression.Constant(value, single.Type)
                        );
                        return Expression.Lambda<Func<TEntity, bool>>(predicateBody, param);
                    }

                // Each anonymous-type member name is looked up as a public instance property on
                // key, so key new { TenantId = 3, Code = "A" } fits the example above. A name
                // missing on key yields null for that member.
                case NewExpression composite:
                    {
                        var keyType = key.GetType();

                        var equals = composite.Members!
                            .Cast<MemberInfo>()
                            .Zip(composite.Arguments.Cast<MemberExpression>(),
                                 (m, arg) =>
                                 {
                                     var keyProp = keyType.GetProperty(m.Name, BindingFlags.Public | BindingFlags.Instance);
                                     var keyValue = keyProp?.GetValue(key);

                                     var value = ConvertKey(keyValue, arg.Type);

                                     return (Expression)Expression.Equal(
                                         arg,
                                         Expression.Constant(value, arg.Type));
                                 })
                            .ToList();

                        var predicateBody = equals.Aggregate(Expression.AndAlso);
                        return Expression.Lambda<Func<TEntity, bool>>(predicateBody, param);
                    }

                default:
                    throw new InvalidOperationException(
                        $"Unsupported identifier expression body type: '{identifierExpression.Body.GetType().Name}'.");
            }
        }

        /// <summary>
        /// Strips one unary node, which is the conversion to object present when a value-type
        /// member is returned as object.
        /// </summary>
        private static Expression UnwrapUnary(Expression expr)
        {
            if (expr is UnaryExpression u)
                return u.Operand;

            return expr;
        }

        /// <summary>
        /// Reads a property's value from entity by reflection; a field or any other kind of member
        /// yields null.
        /// </summary>
        private static object? GetMemberValue(MemberExpression member, object entity)
        {
            if (member.Member is not PropertyInfo prop)
                return null;

            return prop.GetValue(entity);
        }

        /// <summary>
        /// Null passes through, and a value already of the target type is kept. Anything else goes
        /// through Convert.ChangeType to the type, or to its Nullable underlying type; for example,
        /// "7" for an int? member becomes 7. A value that cannot be converted makes ChangeType
        /// throw.
        /// </summary>
        private static object? ConvertKey(object? key, Type targetType)
        {
            if (key == null)
                return null;

            if (targetType.IsInstanceOfType(key))
                return key;

            return Convert.ChangeType(key, Nullable.GetUnderlyingType(targetType) ?? targetType);
        }
    }
}
