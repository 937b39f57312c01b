/*
 * Filters and projects change-tracker entries lazily: by entity type, by the states SaveChanges
 * would write, and into entity/state pairs.
 */
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace Microsoft.EntityFrameworkCore.ChangeTracking
{
    public static class DbEntityEntryLinqExtensions
    {
        public static IEnumerable<EntityEntry> NotNullOfType<T>(this IEnumerable<EntityEntry> source)
        {
            return source.Where(e => e.Entity != null && typeof(T).IsAssignableFrom(e.Entity!.GetType()));
        }

        public static IEnumerable<EntityEntry> ChangesRequireSaving(this IEnumerable<EntityEntry> source)
        {
            return source.Where(e => e.State.HasFlag(EntityState.Added) || e.State.HasFlag(EntityState.Modified) || e.State.HasFlag(EntityState.Deleted));
        }

        public static IEnumerable<KeyValuePair<T, EntityState>> CastToEntityWithStatePairOfType<T>(this IEnumerable<EntityEntry> source)
        {
            // The cast throws InvalidCastException for an entity that is not a T, so filter with
            // NotNullOfType<T> first.
            return source.Select(e => new KeyValuePair<T, EntityState>((T)e.Entity, e.State));
        }
    }
}
