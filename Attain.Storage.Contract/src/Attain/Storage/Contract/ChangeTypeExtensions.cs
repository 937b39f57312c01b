using Microsoft.EntityFrameworkCore;

namespace Attain.Storage.Contract
{
    public static class ChangeTypeExtensions
    {
        /// <summary>
        /// Converts the current entity state to a corresponding database change type.
        /// </summary>
        /// <param name="state">The entity state to convert.</param>
        /// <returns>A <see cref="ChangeType"/> value representing the type of database change that corresponds to the specified
        /// entity state.</returns>
        public static ChangeType ToChangeType(this EntityState state)
        {
            if (state.HasFlag(EntityState.Added)) return ChangeType.I;
            if (state.HasFlag(EntityState.Modified)) return ChangeType.U;
            if (state.HasFlag(EntityState.Deleted)) return ChangeType.D;

            return ChangeType.I;
        }
    }
}
