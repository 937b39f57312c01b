/*
 * Declares the lookups behind item filters. These cover saved favorites for achievements and
 * individuals, fiscal year settings, sort, range, status and date options, and cached statuses and
 * item types. Secondary filter sections and options, and keyword search choices, are also served.
 * Most members take an optional types, subject or scope argument to pick the item kind.
 * SanitizeFilterModel returns nothing and acts on the FilterModel it is given.
 */
using Attain.Contract.Enums;
using Attain.Contract.Models;

namespace Attain.Core.Contract.Utility;

public interface IFiltersUtilityService : IUtilityService, IServiceWithCache
{
	ICollection<FilterFavoriteModel> GetFavoritesAch(FavoriteScope? scope = null);

	ICollection<FilterFavoriteModel> GetFavoritesInd(FavoriteScope? scope = null);

	/// <summary>
	/// The scope must be passed but may be null; a category and an already loaded favorites
	/// collection are optional.
	/// </summary>
	FilterFavoriteModel GetDefaultFavorite(FavoriteScope? scope,
		string category = null,
		ICollection<FilterFavoriteModel> favorites = null);

	FiscalYearSettingsModel GetFiscalYearSettings();

	ICollection<SortOptionItemModel> GetSortOptions(string types = "ach", bool includeDisabled = false);

	ICollection<FilterRangeFavoriteModel> GetRangeFavorites(string subject = "ach");

	ICollection<FilterRangePointModel> GetRangePoints(bool preselected = false);

	/// <summary>
	/// The type defaults to ach and inactive entries are shown by default; a status collection may
	/// be supplied, otherwise it is null.
	/// </summary>
	ICollection<StatusFavoriteItemModel> GetStatusFavorites(string type = "ach",
		bool showInactive = true,
		ICollection<StaItemModel> statuses = null);

	ICollection<FilterDateRangeModel> GetDateRanges();

	ICollection<StaItemModel> GetCachedStatuses();

	ICollection<TypItemModel> GetCachedItemTypes();

	void SanitizeFilterModel(FilterModel filterModel);

	ICollection<FilterSecondarySectionModel> GetSecondaryFiltersSectionModels(string types);

	ICollection<FilterSecondaryOptionModel> GetSecondaryFiltersOptionModels(string types);

	global::FilterSecondaryActiveOptionsModel GetSecondaryFiltersActiveOptionsInd(FilterModel filter);

	global::FilterSecondaryActiveOptionsModel GetSecondaryFiltersStaticOptions(string types);

	ICollection<IdTitleModel> GetKeywordSearchOptions();
}
