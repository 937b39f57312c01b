/*
 * Entity Framework context that stamps audit fields on versioned entities and writes history rows
 * for them when saving. Model configuration comes from IStorageMapping types, which are created
 * lazily and applied in OnModelCreating. A normal save stamps tracked Versionable and
 * SharedVersionable entries with the UTC save time, the acting account and a version number. It
 * then snapshots the entities that need history and saves, and only afterwards asks each
 * snapshotted entity for a history object and saves those in further rounds. The acting account is
 * read from the optional IAccountContext on each save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Attain.Contract;

namespace Attain.Storage.Contract;

public abstract class StorageContext : DbContext
{
    /// <summary>
    /// Optional; when null, every stamp uses account 0, a null proxy id and Guid.Empty for Guid
    /// identities.
    /// </summary>
    private readonly IAccountContext? _accountContext;
    /// <summary>
    /// Mapping instances are only created when OnModelCreating reads Value, so the constructors do
    /// no mapping work.
    /// </summary>
    private readonly List<Lazy<IStorageMapping>> _lazyMappings;

    /// <summary>
    /// Assigned only by the connection-taking constructor; the assembly-scanning constructors leave
    /// it null.
    /// </summary>
    protected readonly IStorageConnection Connection;

    public StorageContext()
    {
        // Scans the assembly that defines StorageContext for concrete IStorageMapping types, and
        // IsAbstract also excludes interfaces. Each type needs a public parameterless constructor,
        // because Activator.CreateInstance builds it when the Lazy is first read.
        _lazyMappings = Assembly.GetAssembly(typeof(StorageContext))!.GetTypes()
            .Where(t => typeof(IStorageMapping).IsAssignableFrom(t) && !t.IsAbstract)
            .Select(t => new Lazy<IStorageMapping>(() => (IStorageMapping)(Activator.CreateInstance(t) ?? throw new NullReferenceException()))).ToList();
    }

    protected StorageContext(Assembly mappingAssembly)
    {
        // Same scan as the parameterless constructor, but over an assembly the derived context
        // chooses, so its mappings can live beside it.
        _lazyMappings = mappingAssembly.GetTypes()
            .Where(t => typeof(IStorageMapping).IsAssignableFrom(t) && !t.IsAbstract)
            .Select(t => new Lazy<IStorageMapping>(() => (IStorageMapping)(Activator.CreateInstance(t) ?? throw new NullReferenceException()))).ToList();
    }

    public StorageContext(IStorageConnection connection,
        IEnumerable<Lazy<IStorageMapping>> lazyMappings, IAccountContext? accountContext)
    {
        Connection = connection;
        // Copied to a list so the caller's enumerable is read only once, here.
        _lazyMappings = lazyMappings.ToList();
        _accountContext = accountContext;
    }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // Each mapping configures its entities on the shared builder in list order; this is where
        // each Lazy is first evaluated.
        _lazyMappings.ForEach(lm => { lm.Value?.Configure(modelBuilder); });

        // Maps DbFunctionExtensions.JsonValue to the built-in SQL function JSON_VALUE, so LINQ
        // calls to it translate into that function in queries.
        modelBuilder.HasDbFunction(
                typeof(DbFunctionExtensions).GetMethod(nameof(DbFunctionExtensions.JsonValue))!)
            .HasName("JSON_VALUE").IsBuiltIn();
    }

    /// <summary>
    /// Saves with nonHistorical set. Added entities still get CreatedAt, CreatedBy and Version 1,
    /// but modified ones keep their Version and Modified fields. No history rows are written
    /// because only one base save runs, and the method returns that save's row count.
    /// </summary>
    public int SaveChangesNonHistorical()
    {
        var saveTime = DateTime.UtcNow;

        //versionable
        var versionableEntries = this.EnumerateVersionableEntries();
        UpdateVersionableEntries(saveTime, versionableEntries, true);

        //shared versionable int
        var sharedVersionableEntries = this.EnumerateSharedVersionableEntries<int>();
        UpdateSharedVersionableEntries(saveTime, sharedVersionableEntries, true);
        //shared versionable guid
        var sharedVersionableEntriesGuid = this.EnumerateSharedVersionableEntries<Guid>();
        UpdateSharedVersionableEntries(saveTime, sharedVersionableEntriesGuid, true);

        //versionables with history
        _ = EnumerateVersionablesWithHistory().ToDictionary(e => e.Key, e => e.Value);
        _ = EnumerateSharedVersionablesWithHistory().ToDictionary(e => e.Key, e => e.Value);

        return base.SaveChanges();
    }
    /// <summary>
    /// Routes the standard save through the stamping and history pipeline.
    /// </summary>
    public override int SaveChanges()
    {
        return SaveChangesInternal();
    }

    public override Task<int> SaveChangesAsync(
        CancellationToken cancellationToken = new CancellationToken())
    {
        return SaveChangesInternalAsync(cancellationToken);
    }

    /// <summary>
    /// Skips all stamping and history and saves the tracker as it stands.
    /// </summary>
    internal int SaveChangesFast()
    {
        return base.SaveChanges();
    }

    internal int SaveChangesInternal()
    {
        var saveTime = DateTime.UtcNow;

        //versionable
        var versionableEntries = this.EnumerateVersionableEntries();
        this.UpdateVersionableEntries(saveTime, versionableEntries);

        //shared versionable int
        var sharedVersionableEntries = this.EnumerateSharedVersionableEntries<int>();
        this.UpdateSharedVersionableEntries(saveTime, sharedVersionableEntries);
        //shared versionable guid
        var sharedVersionableEntriesGuid = this.EnumerateSharedVersionableEntries<Guid>();
        this.UpdateSharedVersionableEntries(saveTime, sharedVersionableEntriesGuid);

        //versionables with history
        var historical = EnumerateVersionablesWithHistory().ToDictionary(e => e.Key, e => e.Value);
        var historical2 = EnumerateVersionablesWithHistory2().ToDictionary(e => e.Key, e => e.Value);
        var sharedHistorical = EnumerateSharedVersionablesWithHistory().ToDictionary(e => e.Key, e => e.Value);

        // History objects are built only after this save, so store-generated values such as new
        // keys are already set on the entities when NewHistory runs.
        var result = base.SaveChanges();

        if (historical.Count > 0)
        {
            CreateHistory(historical);
            // Each history kind is saved in its own round and its count is added to the result.
            // For example, two modified VersionableWithHistory entities and nothing else give 2 +
            // 2 = 4.
            result += base.SaveChanges();
        }

        if (historical2.Count > 0)
        {
            CreateHistory2(historical2);
            result += base.SaveChanges();
        }

        if (sharedHistorical.Count > 0)
        {
            CreateSharedHistory(sharedHistorical);
            result += base.SaveChanges();
        }

        return result;
    }

    /// <summary>
    /// Mirrors SaveChangesInternal step for step; only the first save receives cancellationToken.
    /// </summary>
    internal async Task<int> SaveChangesInternalAsync(CancellationToken cancellationToken = default)
    {
        DateTime saveTime = DateTime.UtcNow;
        //versionable
        var versionableEntries = this.EnumerateVersionableEntries();
        this.UpdateVersionableEntries(saveTime, versionableEntries);

        //shared versionable int
        var sharedVersionableEntries = this.EnumerateSharedVersionableEntries<int>();
        this.UpdateSharedVersionableEntries(saveTime, sharedVersionableEntries);
        //shared versionable guid
        var sharedVersionableEntriesGuid = this.EnumerateSharedVersionableEntries<Guid>();
        this.UpdateSharedVersionableEntries(saveTime, sharedVersionableEntriesGuid);

        //versionables with history
        var historical = EnumerateVersionablesWithHistory().ToDictionary(e => e.Key, e => e.Value);
        var historical2 = EnumerateVersionablesWithHistory2().ToDictionary(e => e.Key, e => e.Value);
        var sharedHistorical = EnumerateSharedVersionablesWithHistory().ToDictionary(e => e.Key, e => e.Value);

        var result = await base.SaveChangesAsync(cancellationToken);

        if (historical.Count > 0)
        {
            CreateHistory(historical);
            result += await base.SaveChangesAsync();
        }
        if (historical2.Count > 0)
        {
            CreateHistory2(historical2);
            result += await base.SaveChangesAsync();
        }
        if (sharedHistorical.Count > 0)
        {
            CreateSharedHistory(sharedHistorical);
            result += await base.SaveChangesAsync();
        }

        return result;
    }

    private IEnumerable<KeyValuePair<Versionable, EntityState>> EnumerateVersionableEntries()
    {
        // Selects tracked Versionable entities through NotNullOfType and ChangesRequireSaving and
        // pairs each with its EntityState.
        return this.ChangeTracker.Entries().NotNullOfType<Versionable>().ChangesRequireSaving().CastToEntityWithStatePairOfType<Versionable>();
    }


    private void UpdateVersionableEntries(DateTime saveTime,
        IEnumerable<KeyValuePair<Versionable, EntityState>> entries, bool nonHistorical = false)
    {
        // The acting account resolves as follows. No account gives 0 and a null proxy id, and a
        // direct account gives its Id and null. A proxy gives NonProxyAccount.Id (0 if absent) and
        // IndividualId as ProxyId, so a proxy with NonProxyAccount Id 42 and IndividualId 7 stamps
        // 42 and 7.
        int accountId = 0;
        int? proxyId = null;
        Attain.Contract.Models.AccountContextModel? account = _accountContext?.Current;
        if (account != null)
        {
            accountId = account.IsProxy ? account.NonProxyAccount?.Id ?? 0 : account.Id;
            if (account.IsProxy)
            {
                proxyId = account.IndividualId;
            }
        }

        foreach (var entry in entries)
        {
            // EntityState is not a flags enum, but Added (4) is the only state whose value has
            // that bit, so this amounts to a check for Added.
            if (entry.Value.HasFlag(EntityState.Added))
            {
                entry.Key.CreatedAt = saveTime;
                entry.Key.CreatedBy = accountId;
                entry.Key.Version = 1;
            }
            else if (!nonHistorical)
            {
                // Any other selected state raises the version by one, so 3 becomes 4;
                // nonHistorical leaves it unchanged.
                entry.Key.Version++;
            }

            // Added entities get Modified fields here as well, with the same time and account as
            // their Created fields.
            if (!nonHistorical)
            {
                entry.Key.ModifiedAt = saveTime;
                entry.Key.ModifiedBy = accountId;
                entry.Key.ProxyId = proxyId;
            }
        }
    }

    private IEnumerable<KeyValuePair<VersionableWithHistory, EntityState>>
        EnumerateVersionablesWithHistory()
    {
        return this.ChangeTracker.Entries().NotNullOfType<VersionableWithHistory>().ChangesRequireSaving().CastToEntityWithStatePairOfType<VersionableWithHistory>();
    }


    private void CreateHistory(IEnumerable<KeyValuePair<VersionableWithHistory, EntityState>> entries)
    {
        foreach (var entry in entries)
        {
            // The direct cast throws InvalidCastException if a VersionableWithHistory does not
            // implement ISaveHistory. ChangeType comes from the state captured before the save.
            History history = ((ISaveHistory)entry.Key).NewHistory();
            history.ChangeType = entry.Value.ToChangeType();
            // Uses this class's Set(Type) with the history's runtime type, so each history class
            // lands in its own set; if the proxy is null, the history is not added.
            this.Set(history.GetType())?.Add(history);
        }
    }

    private IEnumerable<KeyValuePair<VersionableWithHistory2, EntityState>>
        EnumerateVersionablesWithHistory2()
    {
        return this.ChangeTracker.Entries().NotNullOfType<VersionableWithHistory2>().ChangesRequireSaving().CastToEntityWithStatePairOfType<VersionableWithHistory2>();
    }


    private void CreateHistory2(IEnumerable<KeyValuePair<VersionableWithHistory2, EntityState>> entries)
    {
        foreach (var entry in entries)
        {
            // Same as CreateHistory, for VersionableWithHistory2 entities, which must also
            // implement ISaveHistory.
            History history = ((ISaveHistory)entry.Key).NewHistory();
            history.ChangeType = entry.Value.ToChangeType();
            this.Set(history.GetType())?.Add(history);
        }
    }

    private IEnumerable<KeyValuePair<SharedVersionable<TIdentity>, EntityState>>
        EnumerateSharedVersionableEntries<TIdentity>() where TIdentity : struct
    {
        // Unlike the Versionable query, this one takes only Added and Modified states, so deleted
        // shared versionables get no stamps.
        return this.ChangeTracker.Entries().Where(e => e.Entity is SharedVersionable<TIdentity>)
            .Where(e => e.State == EntityState.Added || e.State == EntityState.Modified)
            .Select(e => new KeyValuePair<SharedVersionable<TIdentity>, EntityState>(
                (SharedVersionable<TIdentity>)e.Entity,
                e.State));
    }

    private void UpdateSharedVersionableEntries<TIdentity>(DateTime saveTime,
        IEnumerable<KeyValuePair<SharedVersionable<TIdentity>, EntityState>> entries,
        bool nonHistorical = false) where TIdentity : struct
    {
        int accountId = 0;
        int? proxyId = null;
        Attain.Contract.Models.AccountContextModel? account = _accountContext?.Current;
        if (account != null)
        {
            accountId = account.IsProxy ? account.NonProxyAccount?.Id ?? 0 : account.Id;
            if (account.IsProxy)
            {
                proxyId = account.IndividualId;
            }
        }

        // Converted once, before the loop, so an unsupported TIdentity throws even when there are
        // no entries.
        var typedId = this.ConvertToIdentity<TIdentity>(accountId);

        foreach (var entry in entries)
        {
            if (entry.Value.HasFlag(EntityState.Added))
            {
                entry.Key.CreatedAt = saveTime;
                entry.Key.CreatedBy = typedId;
                entry.Key.Version = 1;
            }
            else if (!nonHistorical)
            {
                // Here else means Modified, the only other state selected.
                entry.Key.Version++;
            }

            if (!nonHistorical)
            {
                entry.Key.ModifiedAt = saveTime;
                entry.Key.ModifiedBy = typedId;
                entry.Key.ProxyId = proxyId;
            }
        }
    }

    /// <summary>
    /// The object cast boxes and unboxes because a generic type parameter cannot be converted from
    /// int or Guid directly. For int it returns the resolved account id. For Guid it returns the
    /// current account's UniqueId, taken directly even for a proxy, or Guid.Empty when there is no
    /// current account.
    /// </summary>
    private TIdentity ConvertToIdentity<TIdentity> (int accountId) where TIdentity : struct
    {
        if (typeof(TIdentity) == typeof(int))
        {
            return (TIdentity)(object)accountId;
        }
        if (typeof(TIdentity) == typeof(Guid))
        {
            return (TIdentity)(object)(_accountContext?.Current?.UniqueId ?? Guid.Empty);
        }
        
        throw new NotSupportedException($"Identity type {typeof(TIdentity)} is not supported.");
    }

    private IEnumerable<KeyValuePair<object, EntityState>>
        EnumerateSharedVersionablesWithHistory()
    {
        // Deleted is included too, so deletions also produce history rows. Entries are typed as
        // object because they span both identity types.
        return this.ChangeTracker.Entries()
            .Where(e => e.Entity is ISaveSharedHistory<int> || e.Entity is ISaveSharedHistory<Guid>)
            .Where(e => e.State == EntityState.Added || e.State == EntityState.Modified ||
                        e.State == EntityState.Deleted)
            .Select(e => new KeyValuePair<object, EntityState>(e.Entity, e.State));
    }

    private void CreateSharedHistory(IEnumerable<KeyValuePair<object, EntityState>> entries)
    {
        foreach (var entry in entries)
        {
            object? history = null;

            // need to handle both int and Guid versioning
            if (entry.Key is ISaveSharedHistory<int> intVersionable)
            {
                history = intVersionable.NewHistory();
                ((SharedHistory<int>)history).ChangeType = entry.Value.ToChangeType();
            }
            else if (entry.Key is ISaveSharedHistory<Guid> guidVersionable)
            {
                history = guidVersionable.NewHistory();
                ((SharedHistory<Guid>)history).ChangeType = entry.Value.ToChangeType();
            }

            // History stays null only for an entity implementing neither interface, which the
            // enumeration above already filters out.
            if (history != null)
            {
                this.Set(history.GetType())?.Add(history);
            }
        }
    }

    public object? DynamicSet(Type entityType)
    {
        // Type.EmptyTypes picks the parameterless generic Set<TEntity>() rather than one-argument
        // overloads such as Set(Type). Returns null if no such method is found.
        return this.GetType().GetMethod(nameof(this.Set), Type.EmptyTypes)?.MakeGenericMethod(entityType).Invoke(this, null);
    }

    public IDbSetProxy? Set(Type entityType)
    {
        dynamic? dbSet = this.DynamicSet(entityType);
        // Passes the reflected set to DbSetProxy.Create to get an IDbSetProxy, letting callers Add
        // an object with no compile-time entity type.
        return DbSetProxy.Create<IDbSetProxy>(dbSet);
    }

    public override void Dispose()
    {
        base.Dispose();
        
    }
}
