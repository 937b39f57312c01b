/*
 * Looks up seed data providers and seed modules from lazily created registrations given to the
 * constructor. GetProviders picks the providers for one entity type and hands an optional database
 * context to those that accept one. GetEntities joins their items into one list, and GetModules
 * filters modules by an optional type. Each lookup reads Value on every registration it tests, so
 * a query creates all providers or all modules, not only the matching ones.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Storage.Contract;

[Export(typeof(SeedDataProviderFactory))]
public class SeedDataProviderFactory
{
    private readonly IEnumerable<Lazy<ISeedDataProvider>>? _seedDataProviders;
    private readonly IEnumerable<Lazy<ISeedModule>>? _seedModules;

    public SeedDataProviderFactory(IEnumerable<Lazy<ISeedDataProvider>>? seedDataProviders, IEnumerable<Lazy<ISeedModule>>? seedModules)
    {
        _seedDataProviders = seedDataProviders;
        _seedModules = seedModules;
    }

    /// <summary>
    /// No entity filter and no context are applied here; enumeration is deferred, so providers are
    /// created as the caller iterates.
    /// </summary>
    public IEnumerable<ISeedDataProvider> GetAllProviders() => _seedDataProviders.Select(l => l.Value);

    public ISeedDataProvider<TEntity>[] GetProviders<TEntity>(object? db = null) where TEntity : class
    {
        WriteConsole.Info($">>>> SeedDataProviderFactory.GetProviders <<<<");

        var providers = _seedDataProviders
            .Where(l =>
            {
                var lazyProviderInterface = l.GetType().GetGenericArguments();
                var genericArgument = lazyProviderInterface.First();
                // Matching tests the created instance, so a provider that implements
                // ISeedDataProvider for several entity types is returned for each of them.
                return l.Value is ISeedDataProvider<TEntity>;
            })
            .ToList()
            .Select(p =>
            {
                return AssignWithContext<TEntity>(p, db);
            })
            .Where(p => p != null)
            .ToArray();

        WriteConsole.Info($">>>> Providers for entity '{typeof(TEntity).Name}' count: {providers.Length} <<<<");

        return providers;
    }

    private ISeedDataProvider<TEntity> AssignWithContext<TEntity>(Lazy<ISeedDataProvider> p, object? db) where TEntity : class
    {
        ISeedDataProvider<TEntity>? provider = p.Value as ISeedDataProvider<TEntity>;

        // SetContext is called only when a db is passed and the provider implements
        // ISeedDataContextProvider; with db null no context is assigned.
        if (provider is not null && db is not null && provider is ISeedDataContextProvider contextProvider)
        {
            contextProvider.SetContext(db);
        }

        if (provider is null)
        {
            // Reached only when the instance is not an ISeedDataProvider<TEntity>, which
            // GetProviders has already filtered out.
            throw new ArgumentException("Could not cast parameter to ISeedDataProvider<TEntity>.", nameof(p));
        }

        return provider;
    }

    public IList<SeedItem<TEntity>> GetEntities<TEntity>(object? db = null) where TEntity : class
    {
        try
        {
            // Joins the items of every matching provider in provider order; with no matching
            // providers the result is an empty list.
            return GetProviders<TEntity>(db)
                ?.Select(x => x.GetEntities())
                .SelectMany(list => list)
                .ToList()
                ?? throw new Exception($"No providers registered for entity type '{typeof(TEntity).FullName}'.");
        }
        catch (Exception ex) when (ex is NullReferenceException nullEx)
        {
            // A NullReferenceException raised during selection is wrapped with the entity type's
            // full name; other exceptions propagate unchanged.
            throw new Exception($"Unable to get entities of type '{typeof(TEntity).FullName}' due to null reference during selection.", nullEx);
        }
    }

    /// <summary>
    /// Filters by typeof(TModule) and then casts; the cast holds because the filter already checked
    /// IsInstanceOfType.
    /// </summary>
    public IList<TModule> GetModules<TModule>() where TModule : class, ISeedModule => GetModules(typeof(TModule)).Select(m => (TModule)m).ToList();

    public IList<ISeedModule> GetModules(Type? type = null)
    {
        WriteConsole.Info($">>>> SeedDataProviderFactory.GetModules <<<<");

        var modules = _seedModules
            .Where(l => type is not null ? type.IsInstanceOfType(l.Value) : true)
            .ToList()
            .Select(m => m.Value)
            .Where(m => m is not null)
            .ToList();

        WriteConsole.Info($">>>> Seed modules count: {modules.Count} <<<<");

        return modules;
    }
}
