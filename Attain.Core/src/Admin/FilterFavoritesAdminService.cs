/*
 * Admin operations on stored favorite filters, each keyed by an id and a FavoriteScope that
 * selects one of several per-scope flags on the entity. The toggle and set-active entry points
 * both funnel into one private routine that takes a function to compute the new flag value.
 * SetDefaultAsync marks a favorite as its category's default for a scope and clears that flag on
 * every other favorite in the same category. Both paths save immediately and then evict the cached
 * filter options whose key combines a three-letter tag from InternalRef with the scope.
 */
using System.Linq.Expressions;
using Attain.Core.Contract.Configuration;
using Microsoft.EntityFrameworkCore;
using Attain.Contract.Enums;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Storage.Entities;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Core.Admin;

[ServiceFilter]
[ServiceExport(typeof(IFilterFavoritesAdminService), typeof(IAdminService), DependencyScope.Request)]
public class FilterFavoritesAdminService : AdminService, IFilterFavoritesAdminService, IAdminService, IServiceWithCache
{
	public FilterFavoritesAdminService(CoreDependencies coreDependencies) : base(coreDependencies)
	{
	}

	[LogBefore("toggle favorite #{id} (scope='{scope}')")]
	public async Task<bool> ToggleActiveAsync(int id, FavoriteScope scope)
	{
		// The lambda inverts the current flag, so a stored false becomes true and the new value is
		// returned.
		return await SetActiveAsync(id, toggle => !toggle, scope);
	}

	[LogBefore("set favorite #{id} (scope='{scope}') active to '{active}'")]
	public async Task<bool> SetActiveAsync(int id, bool active, FavoriteScope scope)
	{

		// The lambda ignores the current value and always yields the requested one.
		return await SetActiveAsync(id, x => active, scope);
	}

	/// <summary>
	/// Shared by toggle and set: it reads the scope's current flag, passes it through setActive,
	/// writes the result back, saves, and evicts the scope's cache entry. It returns the flag value
	/// that was stored.
	/// </summary>
	private async Task<bool> SetActiveAsync(int id, Func<bool,bool> setActive, FavoriteScope scope)
	{
		// FirstAsync throws if no favorite has this id, so an unknown id fails before anything is
		// changed.
		var favEntity = await Db.Set<REFFavorite>().FirstAsync(x => x.Id == id);

		// A scope not matched by this chain falls through to the general Active flag.
		var nextState = setActive(scope == FavoriteScope.Preview  ? favEntity.PreviewActive : 
			scope == FavoriteScope.Nested ? favEntity.NestedActive :
			scope == FavoriteScope.Rgraph ? favEntity.RgraphActive :
			scope == FavoriteScope.Matrix ? favEntity.MatrixActive :
			scope == FavoriteScope.MatrixL1 ? favEntity.MatrixL1Active :
			scope == FavoriteScope.MatrixL2 ? favEntity.MatrixL2Active :
			scope == FavoriteScope.MatrixL3 ? favEntity.MatrixL3Active :
			scope == FavoriteScope.MatrixLX ? favEntity.MatrixLXActive :
			scope == FavoriteScope.Link ? favEntity.LinkActive :
			scope == FavoriteScope.Network ? favEntity.NetworkActive :
			favEntity.Active);
		
		// Preview is handled by its own if; the else-chain below then matches none of its
		// branches, so exactly one flag is written for each listed scope.
		if (scope == FavoriteScope.Preview)
			favEntity.PreviewActive = nextState;
		
		if (scope == FavoriteScope.Nested)
			favEntity.NestedActive = nextState;
		else if(scope == FavoriteScope.Rgraph)
			favEntity.RgraphActive = nextState;
		else if(scope == FavoriteScope.Matrix)
			favEntity.MatrixActive = nextState;
		else if(scope == FavoriteScope.MatrixL1)
			favEntity.MatrixL1Active = nextState;
		else if(scope == FavoriteScope.MatrixL2)
			favEntity.MatrixL2Active = nextState;
		else if(scope == FavoriteScope.MatrixL3)
			favEntity.MatrixL3Active = nextState;
		else if(scope == FavoriteScope.MatrixLX)
			favEntity.MatrixLXActive = nextState;
		else if(scope == FavoriteScope.Network)
			favEntity.NetworkActive = nextState;
		else if(scope == FavoriteScope.Link)
			favEntity.LinkActive = nextState;
		else if(scope == FavoriteScope.Undefined)
			favEntity.Active = nextState;

		Db.Set<REFFavorite>().Update(favEntity);
		// SaveChanges is synchronous here, so the write is committed before the cache is evicted.
		Db.SaveChanges();

		// A non-null InternalRef must have at least three characters or the range throws; a null
		// one gives a null tag, which interpolates as empty, e.g. "filter-options--Preview".
		// "ABCdef" with scope Matrix gives key "filter-options-abc-Matrix".
		var tag = favEntity.InternalRef?[..3].ToLower();
		Cache.Evict($"filter-options-{tag}-{scope}");
		
		return nextState;
	}
	[LogBefore("set favorite #{id} (scope='{scope}') as default")]
	public async Task<int> SetDefaultAsync(int id, FavoriteScope scope)
	{
		// Always true, so every guarded block below runs and clears the other favorites.
		var isDefault = true;
		// Starts on the general Default flag and is replaced by the branch for the chosen scope;
		// the final lookup uses it.
		Expression<Func<REFFavorite, bool>> defaultExpression = x => x.Default == true;

		var fav = await Db.Set<REFFavorite>().FirstAsync(x => x.Id == id);

        if (scope == FavoriteScope.Preview)
        {
            fav.PreviewDefault = isDefault;

            if (isDefault)
            {
				defaultExpression = x => x.PreviewDefault == true;
                // Loads every other favorite in the same Category and clears its Preview default.
                // Those entities are tracked, so the following SaveChanges persists the cleared
                // flags together with this favorite's change.
                Db.Set<REFFavorite>().Where(x => x.Category == fav.Category && x.Id != fav.Id).ToList()
					.ForEach(x => { x.PreviewDefault = false; });
            }
        }

        if (scope == FavoriteScope.Nested)
        {
            fav.NestedDefault = isDefault;

            if (isDefault)
            {
				defaultExpression = x => x.NestedDefault == true;
                Db.Set<REFFavorite>().Where(x => x.Category == fav.Category && x.Id != fav.Id).ToList()
					.ForEach(x => { x.NestedDefault = false; });
            }
        }else if (scope == FavoriteScope.Rgraph)
        {
            fav.RgraphDefault = isDefault;

            if (isDefault)
            {
				defaultExpression = x => x.RgraphDefault == true;
                Db.Set<REFFavorite>().Where(x => x.Category == fav.Category && x.Id != fav.Id).ToList()
					.ForEach(x => { x.RgraphDefault = false; });
            }
        }else if (scope == FavoriteScope.Matrix)
        {
            fav.MatrixDefault = isDefault;

            if (isDefault)
            {
				defaultExpression = x => x.MatrixDefault == true;
                Db.Set<REFFavorite>().Where(x => x.Category == fav.Category && x.Id != fav.Id).ToList()
					.ForEach(x => { x.MatrixDefault = false; });
            }
        }else if (scope == FavoriteScope.MatrixL1)
        {
            fav.MatrixL1Default = isDefault;

            if (isDefault)
            {
				defaultExpression = x => x.MatrixL1Default == true;
                Db.Set<REFFavorite>().Where(x => x.Category == fav.Category && x.Id != fav.Id).ToList()
					.ForEach(x => { x.MatrixL1Default = false; });
            }
        }else if (scope == FavoriteScope.MatrixL2)
        {
            fav.MatrixL2Default = isDefault;

            if (isDefault)
            {
				defaultExpression = x => x.MatrixL2Default == true;
                Db.Set<REFFavorite>().Where(x => x.Category == fav.Category && x.Id != fav.Id).ToList()
					.ForEach(x => { x.MatrixL2Default = false; });
            }
        }else if (scope == FavoriteScope.MatrixL3)
        {
            fav.MatrixL3Default = isDefault;

            if (isDefault)
            {
				defaultExpression = x => x.MatrixL3Default == true;
                Db.Set<REFFavorite>().Where(x => x.Category == fav.Category && x.Id != fav.Id).ToList()
					.ForEach(x => { x.MatrixL3Default = false; });
            }
        }else if (scope == FavoriteScope.MatrixLX)
        {
            fav.MatrixLXDefault = isDefault;

            if (isDefault)
            {
				defaultExpression = x => x.MatrixLXDefault == true;
                Db.Set<REFFavorite>().Where(x => x.Category == fav.Category && x.Id != fav.Id).ToList()
					.ForEach(x => { x.MatrixLXDefault = false; });
            }
        }else if (scope == FavoriteScope.Network)
        {
            fav.NetworkDefault = isDefault;

            if (isDefault)
            {
				defaultExpression = x => x.NetworkDefault == true;
                Db.Set<REFFavorite>().Where(x => x.Category == fav.Category && x.Id != fav.Id).ToList()
					.ForEach(x => { x.NetworkDefault = false; });
            }
        }else if (scope == FavoriteScope.Link)
        {
            fav.LinkDefault = isDefault;

            if (isDefault)
            {
				defaultExpression = x => x.LinkDefault == true;
                Db.Set<REFFavorite>().Where(x => x.Category == fav.Category && x.Id != fav.Id).ToList()
					.ForEach(x => { x.LinkDefault = false; });
            }
        }else if(scope == FavoriteScope.Undefined)
        {
            fav.Default = isDefault;

            if (isDefault)
            {
				defaultExpression = x => x.Default == true;
                Db.Set<REFFavorite>().Where(x => x.Category == fav.Category && x.Id != fav.Id).ToList()
					.ForEach(x => { x.Default = false; });
            }
                
        }



        Db.Set<REFFavorite>().Modify(fav);
        // Persists the chosen favorite and the cleared siblings in one save.
        Db.SaveChanges();

		// Same tag and key rule as in SetActiveAsync, including the three-character requirement.
		var tag = fav.InternalRef?[..3].ToLower();
		Cache.Evict($"filter-options-{tag}-{scope}");

		// After the save, the chosen favorite should be the only one in its category whose flag is
		// true, so this normally returns the id passed in. FirstAsync throws if no favorite in the
		// category matches the expression.
		return (await Db.Set<REFFavorite>().Where(x => x.Category == fav.Category).FirstAsync(defaultExpression)).Id;
	}
}
