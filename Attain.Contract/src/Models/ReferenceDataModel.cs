/*
 * Bundles reference data for syncing. Each set is a nullable collection of sync items wrapping one
 * model type, covering account settings, favorites, filter and range favorites, range points and
 * roles, link types, localization, settings, sort options, statuses, theme images, themes, types,
 * subjects, support categories and keyword search options.
 */
using Attain.Contract.Sync;

namespace Attain.Contract.Models;

public class ReferenceDataModel
{
    public ICollection<SyncItemModel<AccountSettingModel>>? AccSettings { get; set; }
    /// <summary>
    /// Marked obsolete, so using it gives a compiler warning naming FilterFavorites.
    /// </summary>
    [Obsolete("Replaced by FilterFavorites.")]
    public ICollection<SyncItemModel<REFFavoriteModel>>? Favorites { get; set; }
    public ICollection<SyncItemModel<REFFilterFavoriteModel>>? FilterFavorites { get; set; }
    /// <summary>
    /// FilterFavorites2, RangeFavorites2 and RangePoints2 reuse the element types of their
    /// unnumbered partners, so both sets of a pair can be filled at once.
    /// </summary>
    public ICollection<SyncItemModel<REFFilterFavoriteModel>>? FilterFavorites2 { get; set; }
    public ICollection<SyncItemModel<REFFilterRangeFavoriteModel>>? RangeFavorites { get; set; }
    public ICollection<SyncItemModel<REFFilterRangeFavoriteModel>>? RangeFavorites2 { get; set; }
    public ICollection<SyncItemModel<REFFilterRangePointModel>>? RangePoints { get; set; }
    public ICollection<SyncItemModel<REFFilterRangePointModel>>? RangePoints2 { get; set; }
    public ICollection<SyncItemModel<REFFilterRangeRoleModel>>? RangeRoles { get; set; }
    public ICollection<SyncItemModel<REFLinkTypeModel>>? LinkTypes { get; set; }
    public ICollection<SyncItemModel<REFLocalizationModel>>? Localization { get; set; }
    public ICollection<SyncItemModel<REFSettingModel>>? Settings { get; set; }
    public ICollection<SyncItemModel<REFSortModel>>? SortOptions { get; set; }
    public ICollection<SyncItemModel<REFStatusModel>>? Statuses { get; set; }
    public ICollection<SyncItemModel<REFThemeImageModel>>? ThemeImages { get; set; }
    public ICollection<SyncItemModel<REFThemeModel>>? Themes { get; set; }
    public ICollection<SyncItemModel<REFTypeModel>>? Types { get; set; }
    public ICollection<SyncItemModel<SECSubjectModel>>? Subjects { get; set; }
    public ICollection<SyncItemModel<REFSupportCategoryModel>>? SupportCategories { get; set; }
    public ICollection<SyncItemModel<REFFilterKeywordSearchOptionModel>>? KeywordSearchOptions { get; set; }
}
