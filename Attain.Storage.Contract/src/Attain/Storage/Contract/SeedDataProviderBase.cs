/*
 * Base for seed data providers: a subclass returns seed items, each tagged with a mode, and Seed
 * applies them to one entity set. Rows are matched through the Identifier lambda using the
 * DbSetSeedExtensions helpers. Seed runs deletes and creates and saves, then applies default
 * updates and updates and saves again, all through SaveChangesNonHistorical. The context-aware
 * subclass receives the StorageContext before GetEntities is called, so its items can be built
 * from data already in the database.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;

namespace Attain.Storage.Contract
{
    public abstract class SeedDataProviderBase<TEntity> : ISeedDataProvider<TEntity>
        where TEntity : class
    {
        public abstract IList<SeedItem<TEntity>> GetEntities();

        public Expression<Func<TEntity, object>> Identifier { get; }

        protected SeedDataProviderBase(Expression<Func<TEntity, object>> identifier)
        {
            Identifier = identifier;
        }

        public Type GetEntityType()
        {
            return typeof(TEntity);
        }

        /// <summary>
        /// When true, the first save runs with SQL Server IDENTITY_INSERT on, so seed entities can
        /// carry explicit identity values.
        /// </summary>
        protected virtual bool RequiresIdentityInsert => false;

        public void Seed(StorageContext db)
        {

            // The context is handed over before GetEntities, so a context-aware provider can query
            // it while building its items.
            if (this is ISeedDataContextProvider seedDataContextProvider)
            {
                seedDataContextProvider.SetContext(db);
            }

            var set = db.Set<TEntity>();
            var allSeedEntities = GetEntities();

            // Items are split by mode; an item whose mode is none of these four is ignored.
            var entitiesToAdd = allSeedEntities.Where(p => p.SeedEntityMode == SeedMode.Create).Select(p => p.Entity).ToList();
            var entitiesToUpdate = allSeedEntities.Where(p => p.SeedEntityMode == SeedMode.Update).ToList();
            var entitiesToDelete = allSeedEntities.Where(p => p.SeedEntityMode == SeedMode.Delete).Select(p => p.Key).ToList();
            var entitiesToUpdateDefaults = allSeedEntities.Where(p => p.SeedEntityMode == SeedMode.UpdateDefaults).ToList();

            // Deletes are queued before creates, and the first save writes both.
            entitiesToDelete.ForEach(k => set.RemoveIfExists(Identifier, k));
            entitiesToAdd.ForEach(e => set.AddIfNotExists(Identifier, e));

            try
            {
                if (RequiresIdentityInsert)
                {
                    var tableName = db.Model.FindEntityType(typeof(TEntity))?.GetTableName() ?? throw new InvalidOperationException($"Cannot determine table name for entity '{typeof(TEntity).Name}'.");
                    // Doubles any closing bracket so the name stays inside the bracketed
                    // identifier. The table is addressed in the dbo schema whatever schema the
                    // model gives it.
                    var quotedTableName = tableName.Replace("]", "]]");
                    // IDENTITY_INSERT is set per session, so the connection is opened explicitly
                    // to keep the ON, the save and the OFF on one connection. The finally block
                    // closes it even when the save throws.
                    db.Database.OpenConnection();
                    try
                    {
                        db.Database.ExecuteSqlRaw($"SET IDENTITY_INSERT [dbo].[{quotedTableName}] ON");
                        db.SaveChangesNonHistorical();
                        db.Database.ExecuteSqlRaw($"SET IDENTITY_INSERT [dbo].[{quotedTableName}] OFF");
                    }
                    finally
                    {
                        db.Database.CloseConnection();
                    }
                }
                else
                {
                    db.SaveChangesNonHistorical();
                }

                // These run after the first save because the update helpers query the database,
                // where rows created by this same seeder only appear once saved. UpdateDefaults
                // items run before Update items.
                entitiesToUpdateDefaults.ForEach(p => set.UpdateDefaults(Identifier, p.Key, p.UpdateAction));
                entitiesToUpdate.ForEach(p => set.UpdateIfExists(Identifier, p.Key, p.UpdateAction));
                db.SaveChangesNonHistorical();
            }
            catch (DbUpdateException ex)
            {
                // The description goes to standard error, and the original exception is rethrown
                // with its stack intact.
                Console.Error.WriteLine(DescribeFailedSave(db, ex));
                throw;
            }
        }

        // Surfaces the per-entity, per-property string values DbUpdateException wraps, with their
        // lengths and maximum lengths, so an overflowing seed value can be found from the tracked
        // entry state. Truncates long values rather than printing them whole.
        private static string DescribeFailedSave(StorageContext db, DbUpdateException ex)
        {
            var sb = new StringBuilder();
            sb.Append($"Seed save failed for '{typeof(TEntity).Name}': {ex.GetBaseException().Message}");

            // Falls back to every Added or Modified tracked entry when the exception names none.
            var entries = ex.Entries.Count > 0
                ? ex.Entries
                : db.ChangeTracker.Entries().Where(e => e.State is EntityState.Added or EntityState.Modified);

            foreach (var entry in entries)
            {
                sb.AppendLine();
                sb.Append($"  [{entry.State}] {entry.Entity.GetType().Name}:");

                foreach (var prop in entry.Properties)
                {
                    if (prop.CurrentValue is not string current)
                        continue;

                    var maxLength = prop.Metadata.GetMaxLength();
                    var overflows = maxLength != null && current.Length > maxLength.Value;
                    // A 100-character value is shown as its first 80 characters plus an ellipsis,
                    // with len=100; a property with no max length prints max=-.
                    var shown = current.Length > 80 ? current[..80] + "…" : current;
                    sb.Append($" {prop.Metadata.Name}=\"{shown}\"(len={current.Length},max={maxLength?.ToString() ?? "-"})");
                    if (overflows)
                        sb.Append(" *** OVER MAX ***");
                }
            }

            return sb.ToString();
        }
    }
    /// <summary>
    /// Seed provider that also receives the context, cast to TContext, through SetContext before
    /// its items are requested.
    /// </summary>
    public abstract class SeedDataProviderWithContextBase<TEntity, TContext> : SeedDataProviderBase<TEntity>, ISeedDataContextProvider
        where TEntity : class
        where TContext : class
    {
        // Backing field for the property "db"
        private TContext _db;

        protected SeedDataProviderWithContextBase(Expression<Func<TEntity, object>> identifier) : base(identifier)
        {
        }

        /// <summary>
        /// The context instance, cast to <typeparamref name="TContext"/>.
        /// The StorageContext instance is set by the framework via <see cref="ISeedDataContextProvider.SetContext(object)"/>.
        /// </summary>
        /// <exception cref="Exception">
        /// Thrown when the context has not been set yet (typically because the seeder is used
        /// directly rather than via the seed-data framework).
        /// </exception>
        protected TContext db
        {
            get
            {
                if (_db == null)
                    throw new Exception($"Database context '{typeof(TContext).FullName}' is not set in '{GetType().FullName}'.");

                return _db;
            }
        }

        /// <summary>
        /// Explicit implementation, so only code holding the interface can set the context. A null
        /// or a context of another type is rejected; for null the message shows an empty type name.
        /// </summary>
        void ISeedDataContextProvider.SetContext(object db)
        {
            if (db is not TContext context)
                throw new Exception($"The object of type '{db?.GetType().FullName}' is not a valid instance of '{typeof(TContext).FullName}' expected by the seed data provider '{GetType().FullName}'.");

            _db = context;
        }
    }
}
