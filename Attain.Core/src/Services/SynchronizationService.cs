/*
 * Builds the payloads a client downloads to bring its local copy of reference data up to date.
 * GetReferenceDataAsync takes the client's last update time as a cutoff and fills each
 * ReferenceDataModel collection from a private helper. The database-backed helpers tag entries
 * Create, Update or Delete by comparing CreatedAt and ModifiedAt with the cutoff, and they read
 * deleted ids from the matching history table. Helpers built from Utility.Filters lists take no
 * cutoff and tag their entries Update. Account settings merge global default rows with the current
 * account's own values before conversion. Every query goes through the shared Db context, and the
 * helpers are awaited one after another.
 */
using Attain.Contract.Enums;
using Attain.Contract.Models;
using Attain.Contract.Sync;
using Attain.Core.Configuration;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Configuration;
using Attain.Core.Contract.Services;
using Attain.Storage;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Attain.Storage.Mappings;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SyncMode = Attain.Contract.Models.SyncMode;

namespace Attain.Core.Services
{
	[ServiceFilter]
	[ServiceExport(typeof(ISynchronizationService), typeof(ICoreService), DependencyScope.Scoped)]
	public class SynchronizationService : CoreService, ISynchronizationService
	{
		/// <summary>
		/// Db and AccountContext, used below, are not declared in this class; the constructor only
		/// passes coreDependencies on to CoreService.
		/// </summary>
		public SynchronizationService(CoreDependencies coreDependencies) : base(coreDependencies)
		{
		}

		/// <summary>
		/// The helpers are awaited strictly in sequence because they all query the same Db context,
		/// and an Entity Framework Core context does not support overlapping async operations.
		/// Running them through Task.WhenAll would fail for that reason.
		/// </summary>
		[LogBefore("get reference data for sync")]
		public async Task<ReferenceDataModel> GetReferenceDataAsync(SyncModel? sync, CancellationToken cancellationToken = default)
		{
			// A null sync or a null LastUpdateDateTime gives DateTime.MinValue. Every row with a
			// later CreatedAt then lands in a Create list, while the update and delete queries,
			// which require CreatedAt <= date, match only rows stamped exactly MinValue. The
			// result is a full snapshot.
			var date = sync?.LastUpdateDateTime ?? default;

			var rdm = new ReferenceDataModel();

			rdm.Statuses = await GetStatusesAsync(date, cancellationToken);

			rdm.Types = await GetTypesAsync(date, cancellationToken);

			rdm.Themes = await GetThemesAsync(date, cancellationToken);

			rdm.ThemeImages = await GetThemeImagesAsync(date, cancellationToken);

			rdm.Subjects = await GetSubjectsAsync(date, cancellationToken);

			rdm.SortOptions = await GetSortItemsAsync(date, cancellationToken);

			rdm.Settings = await GetSettingsAsync(date, cancellationToken);

			rdm.Localization = [];

			rdm.LinkTypes = await GetLinkTypesAsync(date, cancellationToken);

			rdm.Favorites = await GetFavoritesAsync(date, cancellationToken);

			// The next four collections come from Utility.Filters rather than the database. They
			// ignore the cutoff and are resent in full, as Update items, on each call.
			rdm.FilterFavorites2 = GetFilterFavorites2();

			rdm.RangeFavorites = GetRangeFavorites();

			rdm.RangeFavorites2 = GetRangeFavorites2();

			rdm.RangePoints = GetRangePoints();

			rdm.RangePoints2 = GetRangePoints2();

			rdm.RangeRoles = [];

			// Account settings are resolved for AccountContext.Current, so two accounts with the
			// same cutoff can get different results.
			rdm.AccSettings = await GetAccountSettingsAsync(date, cancellationToken);

			rdm.SupportCategories = await GetSupportCategoriesAsync(date, cancellationToken);

			rdm.KeywordSearchOptions = GetKeywordSearchOptions();

			return rdm;
		}

		[LogBefore("get all filter options for sync")]
		public async Task<SyncFilterModel> GetAllFilterOptionsAsync(SyncModel? sync, CancellationToken cancellationToken = default)
		{
			// Built entirely from Utility.Filters and the fixed lists in GetFocalRangePoints and
			// GetFocalRanges; no database query runs. The "ach" and "all" arguments are passed
			// through as they stand.
			var model = new SyncFilterModel
			{
				DateRanges = Utility.Filters.GetDateRanges(),

				StatusFavorites = Utility.Filters.GetStatusFavorites("ach"),

				StatusFavorites2 = Utility.Filters.GetStatusFavorites("all"),

				DefaultFilterFavorite = Utility.Filters.GetDefaultFavorite(null),

				SecondarySections = Utility.Filters.GetSecondaryFiltersSectionModels("ach"),

				SecondaryOptions = Utility.Filters.GetSecondaryFiltersOptionModels("ach"),

				FocalRangePoints = GetFocalRangePoints(),

				FocalRanges = GetFocalRanges()
			};

			// Task.FromResult wraps the model that is already built, so the await completes at
			// once and the method finishes synchronously.
			return await Task.FromResult(model);
		}

		/// <summary>
		/// Every cutoff-based helper follows this three-query shape. With cutoff T, a row created
		/// after T is Create even if it was also edited after T. A row created at or before T and
		/// modified after T is Update. The two conditions cannot both hold, so an id lands in at
		/// most one of these lists.
		/// </summary>
		private async Task<List<SyncItemModel<REFStatusModel>>> GetStatusesAsync(DateTime date, CancellationToken cancellationToken)
		{
			//GET CREATED ITEMS
			var created = await Db.Set<REFStatus>()
				.AsNoTracking()
				.Where(x => x.CreatedAt > date)
				.ToListAsync(cancellationToken);

			// Select is lazy here; ToSyncModel runs only when the final ToList enumerates the
			// concatenation.
			var createdItems = created.Select(x => new SyncItemModel<REFStatusModel>
			{
				Id = x.Id,
				Model = ToSyncModel(x),
				SyncDataMode = SyncMode.Create
			});


			//GET UPDATED ITEMS
			var updated = await Db.Set<REFStatus>()
				.AsNoTracking()
				.Where(x => x.ModifiedAt > date && x.CreatedAt <= date)
				.ToListAsync(cancellationToken);

			var updatedItems = updated.Select(x => new SyncItemModel<REFStatusModel>
			{
				Id = x.Id,
				Model = ToSyncModel(x),
				SyncDataMode = SyncMode.Update
			});

			//GET DELETED ITEMS
			var deleted = await Db.Set<REFStatusHistory>()
				.AsNoTracking()
				.Where(x => x.ChangeType == ChangeType.D && x.ModifiedAt > date && x.CreatedAt <= date)
				.GroupBy(x => x.Id)
				.Select(g => g.Key)
				.ToListAsync(cancellationToken);

			// Delete items set only Id and SyncDataMode; Model is left unset.
			var deletedItems = deleted.Select(id => new SyncItemModel<REFStatusModel>
			{
				Id = id,
				SyncDataMode = SyncMode.Delete
			});

			// The result lists creates first, then updates, then deletes.
			return createdItems.Concat(updatedItems).Concat(deletedItems).ToList();
		}

		/// <summary>
		/// A type also counts as updated when its status links changed after the cutoff, even if
		/// the type row itself was not modified.
		/// </summary>
		private async Task<List<SyncItemModel<REFTypeModel>>> GetTypesAsync(DateTime date, CancellationToken cancellationToken)
		{
			//GET MODIFIED TYPE TO STATUSES
			var modifiedTypeToStatusTypeIds = await Db.Set<REFTypeToStatusHistory>()
				.AsNoTracking()
				.Where(x => x.ModifiedAt >= date)
				.Select(x => x.TypeId)
				.ToListAsync(cancellationToken);
			// The set feeds the Contains in the update query, which EF Core turns into an IN list.
			// Duplicate TypeIds from several history rows collapse here.
			var modifiedTypeToStatusTypeIdsSet = modifiedTypeToStatusTypeIds.ToHashSet();

			//GET CREATED ITEMS
			var created = await Db.Set<REFType>()
				.Include(x => x.TypToSta)
				.AsNoTracking()
				.Where(x => x.CreatedAt > date)
				.ToListAsync(cancellationToken);

			var createdItems = created.Select(x => new SyncItemModel<REFTypeModel>
			{
				Id = x.Id,
				Model = ToSyncModel(x),
				SyncDataMode = SyncMode.Create
			});


			//GET UPDATED ITEMS
			var updated = await Db.Set<REFType>()
				.Include(x => x.TypToSta)
				.AsNoTracking()
				.Where(x => (x.CreatedAt <= date) && ((x.ModifiedAt > date) || modifiedTypeToStatusTypeIdsSet.Contains(x.Id)))
				.ToListAsync(cancellationToken);

			var updatedItems = updated.Select(x => new SyncItemModel<REFTypeModel>
			{
				Id = x.Id,
				Model = ToSyncModel(x),
				SyncDataMode = SyncMode.Update
			});

			//GET DELETED ITEMS
			var deleted = await Db.Set<REFTypeHistory>()
				.AsNoTracking()
				.Where(x => x.ChangeType == ChangeType.D && x.ModifiedAt > date && x.CreatedAt <= date)
				.GroupBy(x => x.Id)
				.Select(g => g.Key)
				.ToListAsync(cancellationToken);

			var deletedItems = deleted.Select(id => new SyncItemModel<REFTypeModel>
			{
				Id = id,
				SyncDataMode = SyncMode.Delete
			});

			return createdItems.Concat(updatedItems).Concat(deletedItems).ToList();
		}

		/// <summary>
		/// Same create, update and delete split as GetStatusesAsync, with deletes read from
		/// REFThemeHistory.
		/// </summary>
		private async Task<List<SyncItemModel<REFThemeModel>>> GetThemesAsync(DateTime date, CancellationToken cancellationToken)
		{
			//GET CREATED ITEMS
			var created = await Db.Set<REFTheme>()
				.AsNoTracking()
				.Where(x => x.CreatedAt > date)
				.ToListAsync(cancellationToken);

			var createdItems = created.Select(x => new SyncItemModel<REFThemeModel>
			{
				Id = x.Id,
				Model = ToSyncModel(x),
				SyncDataMode = SyncMode.Create
			});


			//GET UPDATED ITEMS
			var updated = await Db.Set<REFTheme>()
				.AsNoTracking()
				.Where(x => x.ModifiedAt > date && x.CreatedAt <= date)
				.ToListAsync(cancellationToken);

			var updatedItems = updated.Select(x => new SyncItemModel<REFThemeModel>
			{
				Id = x.Id,
				Model = ToSyncModel(x),
				SyncDataMode = SyncMode.Update
			});

			//GET DELETED ITEMS
			var deleted = await Db.Set<REFThemeHistory>()
				.AsNoTracking()
				.Where(x => x.ChangeType == ChangeType.D && x.ModifiedAt > date && x.CreatedAt <= date)
				.GroupBy(x => x.Id)
				.Select(g => g.Key)
				.ToListAsync(cancellationToken);

			var deletedItems = deleted.Select(id => new SyncItemModel<REFThemeModel>
			{
				Id = id,
				SyncDataMode = SyncMode.Delete
			});

			return createdItems.Concat(updatedItems).Concat(deletedItems).ToList();
		}

		/// <summary>
		/// Same three-query split, applied to theme images, with deletes read from
		/// REFThemeImageHistory.
		/// </summary>
		private async Task<List<SyncItemModel<REFThemeImageModel>>> GetThemeImagesAsync(DateTime date, CancellationToken cancellationToken)
		{
			//GET CREATED ITEMS
			var created = await Db.Set<REFThemeImage>()
				.AsNoTracking()
				.Where(x => x.CreatedAt > date)
				.ToListAsync(cancellationToken);

			var createdItems = created.Select(x => new SyncItemModel<REFThemeImageModel>
			{
				Id = x.Id,
				Model = ToSyncModel(x),
				SyncDataMode = SyncMode.Create
			});


			//GET UPDATED ITEMS
			var updated = await Db.Set<REFThemeImage>()
				.AsNoTracking()
				.Where(x => x.ModifiedAt > date && x.CreatedAt <= date)
				.ToListAsync(cancellationToken);

			var updatedItems = updated.Select(x => new SyncItemModel<REFThemeImageModel>
			{
				Id = x.Id,
				Model = ToSyncModel(x),
				SyncDataMode = SyncMode.Update
			});

			//GET DELETED ITEMS
			var deleted = await Db.Set<REFThemeImageHistory>()
				.AsNoTracking()
				.Where(x => x.ChangeType == ChangeType.D && x.ModifiedAt > date && x.CreatedAt <= date)
				.GroupBy(x => x.Id)
				.Select(g => g.Key)
				.ToListAsync(cancellationToken);

			var deletedItems = deleted.Select(id => new SyncItemModel<REFThemeImageModel>
			{
				Id = id,
				SyncDataMode = SyncMode.Delete
			});

			return createdItems.Concat(updatedItems).Concat(deletedItems).ToList();
		}

		/// <summary>
		/// Only Create and Update items are produced here. No history table is read, so subjects
		/// never appear as Delete in this payload.
		/// </summary>
		private async Task<List<SyncItemModel<SECSubjectModel>>> GetSubjectsAsync(DateTime date, CancellationToken cancellationToken)
		{
			//GET CREATED ITEMS
			var created = await Db.Set<SECSubject>()
				.AsNoTracking()
				.Where(x => x.CreatedAt > date)
				.ToListAsync(cancellationToken);

			var createdItems = created.Select(x => new SyncItemModel<SECSubjectModel>
			{
				Id = x.Id,
				Model = ToSyncModel(x),
				SyncDataMode = SyncMode.Create
			});


			//GET UPDATED ITEMS
			var updated = await Db.Set<SECSubject>()
				.AsNoTracking()
				.Where(x => x.ModifiedAt > date && x.CreatedAt <= date)
				.ToListAsync(cancellationToken);

			var updatedItems = updated.Select(x => new SyncItemModel<SECSubjectModel>
			{
				Id = x.Id,
				Model = ToSyncModel(x),
				SyncDataMode = SyncMode.Update
			});

			return createdItems.Concat(updatedItems).ToList();
		}

		/// <summary>
		/// All three queries, including the history one, keep only rows with SubjectId 2 or 3. Sort
		/// items for any other subject never reach the client in any mode.
		/// </summary>
		private async Task<List<SyncItemModel<REFSortModel>>> GetSortItemsAsync(DateTime date, CancellationToken cancellationToken)
		{
			//GET CREATED ITEMS
			var created = await Db.Set<REFSort>()
				.AsNoTracking()
				.Where(x => x.CreatedAt > date && (x.SubjectId == 2 || x.SubjectId == 3))
				.ToListAsync(cancellationToken);

			var createdItems = created.Select(x => new SyncItemModel<REFSortModel>
			{
				Id = x.Id,
				Model = ToSyncModel(x),
				SyncDataMode = SyncMode.Create
			});


			//GET UPDATED ITEMS
			var updated = await Db.Set<REFSort>()
				.AsNoTracking()
				.Where(x => x.ModifiedAt > date && x.CreatedAt <= date && (x.SubjectId == 2 || x.SubjectId == 3))
				.ToListAsync(cancellationToken);

			var updatedItems = updated.Select(x => new SyncItemModel<REFSortModel>
			{
				Id = x.Id,
				Model = ToSyncModel(x),
				SyncDataMode = SyncMode.Update
			});

			//GET DELETED ITEMS
			var deleted = await Db.Set<REFSortHistory>()
				.AsNoTracking()
				.Where(x => x.ChangeType == ChangeType.D && x.ModifiedAt > date && x.CreatedAt <= date && (x.SubjectId == 2 || x.SubjectId == 3))
				.GroupBy(x => x.Id)
				.Select(g => g.Key)
				.ToListAsync(cancellationToken);

			var deletedItems = deleted.Select(id => new SyncItemModel<REFSortModel>
			{
				Id = id,
				SyncDataMode = SyncMode.Delete
			});

			return createdItems.Concat(updatedItems).Concat(deletedItems).ToList();
		}

		/// <summary>
		/// Same three-query split as GetStatusesAsync, applied to REFSetting, with deletes read
		/// from REFSettingHistory.
		/// </summary>
		private async Task<List<SyncItemModel<REFSettingModel>>> GetSettingsAsync(DateTime date, CancellationToken cancellationToken)
		{
			//GET CREATED ITEMS
			var created = await Db.Set<REFSetting>()
				.AsNoTracking()
				.Where(x => x.CreatedAt > date)
				.ToListAsync(cancellationToken);

			var createdItems = created.Select(x => new SyncItemModel<REFSettingModel>
			{
				Id = x.Id,
				Model = ToSyncModel(x),
				SyncDataMode = SyncMode.Create
			});


			//GET UPDATED ITEMS
			var updated = await Db.Set<REFSetting>()
				.AsNoTracking()
				.Where(x => x.ModifiedAt > date && x.CreatedAt <= date)
				.ToListAsync(cancellationToken);

			var updatedItems = updated.Select(x => new SyncItemModel<REFSettingModel>
			{
				Id = x.Id,
				Model = ToSyncModel(x),
				SyncDataMode = SyncMode.Update
			});

			//GET DELETED ITEMS
			var deleted = await Db.Set<REFSettingHistory>()
				.AsNoTracking()
				.Where(x => x.ChangeType == ChangeType.D && x.ModifiedAt > date && x.CreatedAt <= date)
				.GroupBy(x => x.Id)
				.Select(g => g.Key)
				.ToListAsync(cancellationToken);

			var deletedItems = deleted.Select(id => new SyncItemModel<REFSettingModel>
			{
				Id = id,
				SyncDataMode = SyncMode.Delete
			});

			return createdItems.Concat(updatedItems).Concat(deletedItems).ToList();
		}

		/// <summary>
		/// A link type counts as updated when its own row changed or when its type links did. Each
		/// non-deleted item carries the full list of its linked TypeIds as JSON.
		/// </summary>
		private async Task<List<SyncItemModel<REFLinkTypeModel>>> GetLinkTypesAsync(DateTime date, CancellationToken cancellationToken)
		{
			// Union of two id lists fetched one after the other. The first holds link types
			// modified after T and created at or before T; the second holds the LinkTypeIds of
			// REFTypeToLinkType rows created or modified after T. Union drops duplicates. Example:
			// link type 4 is untouched itself but gains a new type link after T, so 4 joins the
			// set.
			var allUpdatedIds = ((await Db.Set<REFLinkType>()
				.AsNoTracking()
				.Where(x => x.ModifiedAt > date && x.CreatedAt <= date)
				.Select(x => x.Id)
				.ToListAsync(cancellationToken)).Union(await Db.Set<REFTypeToLinkType>()
				.AsNoTracking()
				.Where(x => x.ModifiedAt > date || x.CreatedAt > date)
				.Select(x => x.LinkTypeId)
				.ToListAsync(cancellationToken))).ToHashSet();

			var created = await Db.Set<REFLinkType>()
				.AsNoTracking()
				.Where(x => x.CreatedAt > date)
				.ToListAsync(cancellationToken);

			var createdItems = created.Select(x => new SyncItemModel<REFLinkTypeModel>
			{
				Id = x.Id,
				Model = ToSyncModel(x),
				SyncDataMode = SyncMode.Create
			}).ToList();

			// The CreatedAt <= date test keeps a link type created after T only in the Create
			// list, even when its links also changed.
			var updated = await Db.Set<REFLinkType>()
				.AsNoTracking()
				.Where(x => allUpdatedIds.Contains(x.Id) && x.CreatedAt <= date)
				.ToListAsync(cancellationToken);

			var updatedItems = updated.Select(x => new SyncItemModel<REFLinkTypeModel>
			{
				Id = x.Id,
				Model = ToSyncModel(x),
				SyncDataMode = SyncMode.Update
			}).ToList();

			var deleted = await Db.Set<REFLinkTypeHistory>()
				.AsNoTracking()
				.Where(x => x.ChangeType == ChangeType.D && x.ModifiedAt > date && x.CreatedAt <= date)
				.GroupBy(x => x.Id)
				.Select(g => g.Key)
				.ToListAsync(cancellationToken);

			var deletedItems = deleted.Select(id => new SyncItemModel<REFLinkTypeModel>
			{
				Id = id,
				SyncDataMode = SyncMode.Delete
			}).ToList();

			var syncItems = createdItems.Concat(updatedItems).Concat(deletedItems).ToList();

			// Takes the ids of created and updated entries only, because deleted ids need no type
			// list.
			var nonDeletedLinkTypeIds = syncItems.Where(x => x.SyncDataMode != SyncMode.Delete).Select(x => x.Id).ToList();

			// Loads every type link of those link types, not just the changed ones, so that the
			// serialized list is complete.
			var itemTypes = await Db.Set<REFTypeToLinkType>()
				.AsNoTracking()
				.Where(x => nonDeletedLinkTypeIds.Contains(x.LinkTypeId))
				.Select(x => new { x.LinkTypeId, x.TypeId })
				.ToListAsync(cancellationToken);

			// Lookup from each LinkTypeId to the TypeIds linked to it.
			var itemTypesLookup = itemTypes.GroupBy(x => x.LinkTypeId)
				.ToDictionary(g => g.Key, g => g.Select(x => x.TypeId).ToList());

			// The assignment sticks because syncItems is a materialized list; enumerating a lazy
			// Select again would build fresh objects without it. Example: link type 4 with links
			// to types 2 and 9 gets "[2,9]" in query order, and a link type with no links gets
			// "[]".
			foreach (var item in syncItems.Where(x => x.SyncDataMode != SyncMode.Delete && x.Model != null))
			{
				item.Model.SerializedSourceItemTypes = JsonConvert.SerializeObject(itemTypesLookup.TryGetValue(item.Id, out var typeIds) ? typeIds : []);
			}

			return syncItems;
		}

		/// <summary>
		/// Every REFFavoriteOld row is sent as Update whatever the cutoff; only deletions are
		/// compared with it, through the history table.
		/// </summary>
		private async Task<List<SyncItemModel<REFFavoriteModel>>> GetFavoritesAsync(DateTime date, CancellationToken cancellationToken)
		{
			var acc = AccountContext.Current;
			// True when any CORIndToInd row has the current individual as ParentId, RoleId 5 and a
			// child whose status is open. It decides the Smart flags below.
			var hasDirectReports = await Db.Set<CORIndToInd>()
				.AsNoTracking()
				.AnyAsync(x => x.ParentId == acc.IndividualId && x.Child.Status.Open && x.RoleId == 5, cancellationToken);

			//never send created because they will always get all favorites on new device
			//GET UPDATED ITEMS
			var updated = await Db.Set<REFFavoriteOld>()
				.AsNoTracking()
				.ToListAsync(cancellationToken);

			// ToSyncFavoriteModel starts each favorite with Smart set to true.
			var updatedItems = updated.Select(ToSyncFavoriteModel).ToList();

			// Without such a relation, favorites whose InternalRef is in this set are sent with
			// Smart false, and the rest keep true. A favorite with a null InternalRef is never
			// matched, and matching is case-sensitive under the default string comparer.
			if (!hasDirectReports)
			{
				var exclude = new HashSet<string>()
				{
					"indMyDirRep",
					"indMyAllRep",
					"indMyDirRepNoActiveAch",
					"achMyDirRep",
					"achMyDirRepThisFY",
					"achMyDirRepLastFY",
					"achMyDirRepNextFY",
					"achMyAllRep",
					"achMyAllRepThisFY",
					"achMyAllRepLastFY",
					"achMyAllRepNextFY"
				};

				foreach (var f in updatedItems.Where(x => x.InternalRef != null && exclude.Contains(x.InternalRef!)))
				{
					f.Smart = false;
				}
			}

			// Add keyword filter ids
			UpdateFavoriteSecondaryFilterIds(updatedItems);

			//GET DELETED ITEMS
			var deleted = await Db.Set<REFFavoriteOldHistory>()
				.AsNoTracking()
				.Where(x => x.ChangeType == ChangeType.D && x.ModifiedAt > date && x.CreatedAt <= date)
				.GroupBy(x => x.Id)
				.Select(g => g.Key)
				.ToListAsync(cancellationToken);

			// Deleted ids come from REFFavoriteOldHistory with the same rules as in
			// GetStatusesAsync.
			var deletedItems = deleted.Select(id => new SyncItemModel<REFFavoriteModel>
			{
				Id = id,
				SyncDataMode = SyncMode.Delete
			});

			// Each favorite is wrapped as Update after the Smart and secondary filter adjustments,
			// and the Delete entries are appended after them.
			return updatedItems.Select(x => new SyncItemModel<REFFavoriteModel>
			{
				Id = x.Id,
				Model = x,
				SyncDataMode = SyncMode.Update
			}).Concat(deletedItems).ToList();
		}

		/// <summary>
		/// Combines GetFavoritesAch first and then GetFavoritesInd, skipping either list when it is
		/// null or empty. Each entry is copied field by field into a REFFilterFavoriteModel tagged
		/// Update, and no cutoff applies.
		/// </summary>
		private List<SyncItemModel<REFFilterFavoriteModel>> GetFilterFavorites2()
		{
			var favorites = new List<FilterFavoriteModel>();

			var favoritesFirstAch = Utility.Filters.GetFavoritesAch();
			if (favoritesFirstAch != null && favoritesFirstAch.Count > 0)
				favorites.AddRange(favoritesFirstAch);

			var favoritesFirstInd = Utility.Filters.GetFavoritesInd();
			if (favoritesFirstInd != null && favoritesFirstInd.Count > 0)
				favorites.AddRange(favoritesFirstInd);

			return favorites.Select(x => new SyncItemModel<REFFilterFavoriteModel>
			{
				Id = x.Id,
				Model = new REFFilterFavoriteModel
				{
					Id = x.Id,
					InternalId = x.InternalId,
					Title = x.Title,
					Category = x.Category,
					Order = x.Order,
					Active = x.Active,
					Default = x.Default,
					RangePointIdsWithLevels = x.RangePointIdsWithLevels,
					RangeRoleIds = x.RangeRoleIds,
					Statuses = x.Statuses,
					DateRange = x.DateRange,
					Types = x.Types,
					Deleted = x.Deleted,
					InactiveIndividuals = x.InactiveIndividuals,
					SecondaryFiltersOptionIds = x.SecondaryFiltersOptionIds,
					PlanningFiltersOptionIds = x.PlanningFiltersOptionIds,
					ControllerRef = x.ControllerRef,
					Scopes = x.Scopes
				},
				SyncDataMode = SyncMode.Update
			}).ToList();
		}

		/// <summary>
		/// Projects Utility.Filters.GetRangeFavorites("ach") into Update items; no cutoff applies.
		/// </summary>
		private List<SyncItemModel<REFFilterRangeFavoriteModel>> GetRangeFavorites()
		{
			return Utility.Filters.GetRangeFavorites("ach").Select(x => new SyncItemModel<REFFilterRangeFavoriteModel>
			{
				Id = x.Id,
				Model = new REFFilterRangeFavoriteModel
				{
					Id = x.Id,
					InternalRef = x.InternalRef,
					Title = x.Title,
					Order = x.Order,
					RangePointIdsWithLevels = x.RangePointIdsWithLevels,
					Visible = x.Visible
				},
				SyncDataMode = SyncMode.Update
			}).ToList();
		}

		/// <summary>
		/// Same source, argument and projection as GetRangeFavorites; this result fills
		/// RangeFavorites2.
		/// </summary>
		private List<SyncItemModel<REFFilterRangeFavoriteModel>> GetRangeFavorites2()
		{
			return Utility.Filters.GetRangeFavorites("ach").Select(x => new SyncItemModel<REFFilterRangeFavoriteModel>
			{
				Id = x.Id,
				Model = new REFFilterRangeFavoriteModel
				{
					Id = x.Id,
					InternalRef = x.InternalRef,
					Title = x.Title,
					Order = x.Order,
					RangePointIdsWithLevels = x.RangePointIdsWithLevels,
					Visible = x.Visible
				},
				SyncDataMode = SyncMode.Update
			}).ToList();
		}

		/// <summary>
		/// Wraps Utility.Filters.GetRangePoints(false) as Update items, copying the level,
		/// direction, selection and order fields.
		/// </summary>
		private List<SyncItemModel<REFFilterRangePointModel>> GetRangePoints()
		{
			return Utility.Filters.GetRangePoints(false).Select(x => new SyncItemModel<REFFilterRangePointModel>
			{
				Id = x.Id,
				Model = new REFFilterRangePointModel
				{
					Id = x.Id,
					Title = x.Title,
					Level = x.Level,
					MaxLevel = x.MaxLevel,
					IndDirection = x.IndDirection,
					Selected = x.Selected,
					Order = x.Order
				},
				SyncDataMode = SyncMode.Update
			}).ToList();
		}

		/// <summary>
		/// Same source and projection as GetRangePoints; this result fills RangePoints2.
		/// </summary>
		private List<SyncItemModel<REFFilterRangePointModel>> GetRangePoints2()
		{
			return Utility.Filters.GetRangePoints(false).Select(x => new SyncItemModel<REFFilterRangePointModel>
			{
				Id = x.Id,
				Model = new REFFilterRangePointModel
				{
					Id = x.Id,
					Title = x.Title,
					Level = x.Level,
					MaxLevel = x.MaxLevel,
					IndDirection = x.IndDirection,
					Selected = x.Selected,
					Order = x.Order
				},
				SyncDataMode = SyncMode.Update
			}).ToList();
		}

		/// <summary>
		/// Keyword search options carry only Id and Title and are sent as Update on each call.
		/// </summary>
		private List<SyncItemModel<REFFilterKeywordSearchOptionModel>> GetKeywordSearchOptions()
		{
			return Utility.Filters.GetKeywordSearchOptions().Select(x => new SyncItemModel<REFFilterKeywordSearchOptionModel>
			{
				Id = x.Id,
				Model = new REFFilterKeywordSearchOptionModel
				{
					Id = x.Id,
					Title = x.Title
				},
				SyncDataMode = SyncMode.Update
			}).ToList();
		}

		/// <summary>
		/// Same three-query split as GetStatusesAsync, applied to support categories.
		/// </summary>
		private async Task<List<SyncItemModel<REFSupportCategoryModel>>> GetSupportCategoriesAsync(DateTime date, CancellationToken cancellationToken)
		{
			//GET CREATED ITEMS
			var created = await Db.Set<REFSupportCategory>()
				.AsNoTracking()
				.Where(x => x.CreatedAt > date)
				.ToListAsync(cancellationToken);

			var createdItems = created.Select(x => new SyncItemModel<REFSupportCategoryModel>
			{
				Id = x.Id,
				Model = ToSyncModel(x),
				SyncDataMode = SyncMode.Create
			});

			//GET UPDATED ITEMS
			var updated = await Db.Set<REFSupportCategory>()
				.AsNoTracking()
				.Where(x => x.ModifiedAt > date && x.CreatedAt <= date)
				.ToListAsync(cancellationToken);

			var updatedItems = updated.Select(x => new SyncItemModel<REFSupportCategoryModel>
			{
				Id = x.Id,
				Model = ToSyncModel(x),
				SyncDataMode = SyncMode.Update
			});

			//GET DELETED ITEMS
			var deleted = await Db.Set<REFSupportCategoryHistory>()
				.AsNoTracking()
				.Where(x => x.ChangeType == ChangeType.D && x.ModifiedAt > date && x.CreatedAt <= date)
				.GroupBy(x => x.Id)
				.Select(g => g.Key)
				.ToListAsync(cancellationToken);

			var deletedItems = deleted.Select(id => new SyncItemModel<REFSupportCategoryModel>
			{
				Id = id,
				SyncDataMode = SyncMode.Delete
			});

			return createdItems.Concat(updatedItems).Concat(deletedItems).ToList();
		}

		/// <summary>
		/// Builds account settings from two layers: global AccountDefaultSetting rows and the
		/// current account's AccountSetting overrides, both compared with the cutoff. The working
		/// list holds AccountDefaultSettingModel items keyed by the default's id. Override values
		/// are written into it, it is passed through Utility.Individuals.ProcessSetting, and it is
		/// finally converted to AccountSettingModel.
		/// </summary>
		private async Task<List<SyncItemModel<AccountSettingModel>>> GetAccountSettingsAsync(DateTime date, CancellationToken cancellationToken)
		{
			var accContext = AccountContext.Current;

			var defaultCreated = await Db.Set<AccountDefaultSetting>()
				.AsNoTracking()
				.Where(x => x.CreatedAt > date)
				.ToListAsync(cancellationToken);

			var defaultCreatedItems = defaultCreated.Select(x => new SyncItemModel<AccountDefaultSettingModel>
			{
				Id = x.Id,
				Model = x.ToModel(),
				SyncDataMode = SyncMode.Create
			}).ToList();


			var defaultUpdated = await Db.Set<AccountDefaultSetting>()
				.AsNoTracking()
				.Where(x => x.ModifiedAt > date && x.CreatedAt <= date)
				.ToListAsync(cancellationToken);

			var defaultUpdatedItems = defaultUpdated.Select(x => new SyncItemModel<AccountDefaultSettingModel>
			{
				Id = x.Id,
				Model = x.ToModel(),
				SyncDataMode = SyncMode.Update
			}).ToList();

			// Updated defaults are matched against the account's overrides no matter when those
			// overrides changed, so an edited default still goes out with the account's own value.
			// Example: default 12 changes after T while the account has kept value "X" since
			// earlier; item 12 is sent as Update with Value "X".
			var defaultUpdatedIds = defaultUpdated.Select(x => x.Id).ToList();
			var accOverrides = await Db.Set<AccountSetting>()
				.AsNoTracking()
				.Where(x => x.AccountId == accContext.Id && defaultUpdatedIds.Contains(x.DefaultId))
				.ToListAsync(cancellationToken);

			foreach (var accOverride in accOverrides)
			{
				var overridden = defaultUpdatedItems.FirstOrDefault(x => x.Id == accOverride.DefaultId);
				if (overridden?.Model != null)
				{
					overridden.Model.Value = accOverride.Value;
				}
			}

			var defaultDeleted = await Db.Set<AccountDefaultSettingHistory>()
				.AsNoTracking()
				.Where(x => x.ChangeType == ChangeType.D && x.ModifiedAt > date && x.CreatedAt <= date)
				.GroupBy(x => x.Id)
				.Select(g => g.Key)
				.ToListAsync(cancellationToken);

			var defaultDeletedItems = defaultDeleted.Select(id => new SyncItemModel<AccountDefaultSettingModel>
			{
				Id = id,
				SyncDataMode = SyncMode.Delete
			}).ToList();

			// This list is mutable: the override loops below edit its entries in place and append
			// new ones, and each later loop sees what the earlier ones added.
			var settings = defaultCreatedItems.Concat(defaultUpdatedItems).Concat(defaultDeletedItems).ToList();

			// The whole default table, converted to models, serves as a lookup for defaults that
			// must be sent even though the default row itself did not change.
			var allDefaultSettings = (await Db.Set<AccountDefaultSetting>()
				.AsNoTracking()
				.ToListAsync(cancellationToken)).Select(x => x.ToModel()).ToList();


			// Account overrides are split by the same cutoff rules. Deleted overrides come from
			// the history table and yield only their nullable DefaultId.
			var accCreated = await Db.Set<AccountSetting>()
				.AsNoTracking()
				.Where(x => x.AccountId == accContext.Id && x.CreatedAt > date)
				.ToListAsync(cancellationToken);

			var accUpdated = await Db.Set<AccountSetting>()
				.AsNoTracking()
				.Where(x => x.AccountId == accContext.Id && x.ModifiedAt > date && x.CreatedAt <= date)
				.ToListAsync(cancellationToken);

			var accDeleted = await Db.Set<AccountSettingHistory>()
				.AsNoTracking()
				.Where(x => x.AccountId == accContext.Id && x.ChangeType == ChangeType.D && x.ModifiedAt > date && x.CreatedAt <= date)
				.Select(x => x.DefaultId)
				.ToListAsync(cancellationToken);

			// When the account dropped an override after T, the default is resent as Update so
			// that the item carries the default value again, unless that id is already in the
			// list. Null DefaultIds are skipped, and nothing is added if the default row no longer
			// exists. Example: the override for default 12 is deleted and the default is
			// unchanged, so item 12 goes out with the default's Value.
			foreach (var defaultId in accDeleted.Where(id => id != null).Select(id => id!.Value))
			{
				if (!settings.Any(x => x.Id == defaultId))
				{
					var defaultSetting = allDefaultSettings.FirstOrDefault(x => x.Id == defaultId);

					if (defaultSetting != null)
					{
						settings.Add(new SyncItemModel<AccountDefaultSettingModel>
						{
							Id = defaultSetting.Id,
							Model = defaultSetting,
							SyncDataMode = SyncMode.Update
						});
					}
				}				
			}

			// A new override writes its Value onto an existing Create or Update entry for the same
			// default, whose Model is always set. When the default is not yet in the list, the
			// loop instead adds an Update entry built from the default's fields with the
			// override's Value. An existing Delete entry is not edited; the else branch then adds
			// something only if the default row is still in allDefaultSettings.
			foreach (var accSetting in accCreated)
			{
				var synced = settings.FirstOrDefault(x => x.Id == accSetting.DefaultId);
				if (synced != null && synced.SyncDataMode != SyncMode.Delete)
				{
					synced.Model!.Value = accSetting.Value;
				}
				else
				{
					var defaultSetting = allDefaultSettings.FirstOrDefault(x => x.Id == accSetting.DefaultId);
					if (defaultSetting != null)
					{
						var accountDefaultSettingModel = new AccountDefaultSettingModel
						{
							Id = defaultSetting.Id,
							InternalRef = defaultSetting.InternalRef,
							Title = defaultSetting.Title,
							Category = defaultSetting.Category,
							DataType = defaultSetting.DataType,
							Order = defaultSetting.Order,
							Value = accSetting.Value
						};

						settings.Add(new SyncItemModel<AccountDefaultSettingModel>
						{
							Id = accSetting.DefaultId,
							Model = accountDefaultSettingModel,
							SyncDataMode = SyncMode.Update
						});
					}
				}
			}

			// Updated overrides go through the same merge as created ones. No override can be in
			// both lists, because their CreatedAt conditions exclude each other.
			foreach (var accSetting in accUpdated)
			{
				var synced = settings.FirstOrDefault(x => x.Id == accSetting.DefaultId);
				if (synced != null && synced.SyncDataMode != SyncMode.Delete)
				{
					synced.Model!.Value = accSetting.Value;
				}
				else
				{
					var defaultSetting = allDefaultSettings.FirstOrDefault(x => x.Id == accSetting.DefaultId);
					if (defaultSetting != null)
					{
						var accountDefaultSettingModel = new AccountDefaultSettingModel
						{
							Id = defaultSetting.Id,
							InternalRef = defaultSetting.InternalRef,
							Title = defaultSetting.Title,
							Category = defaultSetting.Category,
							DataType = defaultSetting.DataType,
							Order = defaultSetting.Order,
							Value = accSetting.Value
						};

						settings.Add(new SyncItemModel<AccountDefaultSettingModel>
						{
							Id = accSetting.DefaultId,
							Model = accountDefaultSettingModel,
							SyncDataMode = SyncMode.Update
						});
					}
				}
			}

			//Update layout options
			var layouts = Utility.Licenses.GetLayoutItems();
			// These lookups are fetched once and shared by every ProcessSetting call; the
			// favorites are limited to Category "Achievements".
			var weeklyEmailTemplates = Utility.Templates.GetAchSummaryTemplates();
			var nestedModes = Utility.Individuals.GetNestedLayoutModes();
			var favorites = await Db.Set<REFFavorite>().Where(f => f.Category == "Achievements").AsNoTracking().ToListAsync(cancellationToken);
			// Delete entries have no Model and are skipped. ProcessSetting receives the model
			// object itself, so whatever it sets on it is what the conversion below reads.
			foreach (var setting in settings.Where(x => x.Model != null))
			{
				Utility.Individuals.ProcessSetting(setting.Model!, layouts, weeklyEmailTemplates, nestedModes, favorites);
			}

			// Id here is the default setting's id, not an AccountSetting row id. AccountId is the
			// current account on each entry, including plain defaults. Options is serialized to
			// JSON, and Delete entries keep a null Model.
			return settings.Select(x => new SyncItemModel<AccountSettingModel>
			{
				Id = x.Id,
				Model = x.Model != null ? new AccountSettingModel
				{
					Id = x.Id,
					AccountId = accContext.Id,
					InternalRef = x.Model.InternalRef,
					Value = x.Model.Value,
					Options = JsonConvert.SerializeObject(x.Model.Options)
				} : null,
				SyncDataMode = x.SyncDataMode
			}).ToList();
		}

		/// <summary>
		/// Sets SecondaryFiltersOptionIds for each favorite whose Id is a key in this fixed map;
		/// other favorites keep the property as constructed. Example: favorite 51 receives [3] and
		/// favorite 40 receives [2].
		/// </summary>
		private static void UpdateFavoriteSecondaryFilterIds(List<REFFavoriteModel> favoriteModels)
		{
			var dict = new Dictionary<int, int[]>()
			{
				{ 39, [1] },
				{ 40, [2] },
				{ 46, [1] },
				{ 51, [3] },
				{ 57, [2] },
				{ 60, [2] },
				{ 61, [3] },
				{
					66, [2]
				},
				{
					70, [2]
				}
			};

			foreach (var favoriteModel in favoriteModels.Where(f => dict.ContainsKey(f.Id)))
			{
				favoriteModel.SecondaryFiltersOptionIds = dict[favoriteModel.Id];
			}
		}

		/// <summary>
		/// Each ToSyncModel overload copies one entity's columns into its client model. Overload
		/// resolution on the entity type picks the matching one inside each Get…Async helper.
		/// </summary>
		private static REFStatusModel ToSyncModel(REFStatus x)
		{
			return new REFStatusModel
			{
				Id = x.Id,
				InternalRef = x.InternalRef,
				Title = x.Title,
				Color = x.Color,
				Open = x.Open,
				Active = x.Active,
				Default = x.Default,
				Order = x.Order,
				Achieved = x.Achieved,
				ReqAgreeNote = x.ReqAgreeNote,
				Requires = x.Requires,
				TypeId = x.TypeId,
				SubjectId = x.SubjectId
			};
		}

		/// <summary>
		/// SerializedStatuses is a JSON array of the linked StatusIds, for example "[3,5]", or null
		/// when TypToSta is null. Both type queries Include TypToSta so that it is loaded here.
		/// </summary>
		private static REFTypeModel ToSyncModel(REFType x)
		{
			return new REFTypeModel
			{
				Id = x.Id,
				InternalRef = x.InternalRef,
				Title = x.Title,
				SubjectId = x.SubjectId,
				BuiltIn = x.BuiltIn,
				Active = x.Active,
				Default = x.Default,
				Order = x.Order,
				ReqAgreeNote = x.ReqAgreeNote,
				DeliverableOption = x.DeliverableOption,
				TargetOption = x.TargetOption,
				IndicatorOption = x.IndicatorOption,
				ClearDates = x.ClearDates,
				AutoClearDates = x.AutoClearDates,
				AutoLinkTypeId = x.AutoLinkTypeId,
				IndLinkRequired = x.IndLinkRequired,
				SerializedStatuses = x.TypToSta != null ? JsonConvert.SerializeObject(x.TypToSta.Select(ts => ts.StatusId).ToList()) : null
			};
		}

		private static REFThemeModel ToSyncModel(REFTheme x)
		{
			return new REFThemeModel
			{
				Id = x.Id,
				InternalRef = x.InternalRef,
				Title = x.Title,
				Link = x.Link,
				Resource = x.Resource,
				Active = x.Active,
				Default = x.Default,
			};
		}

		private static REFThemeImageModel ToSyncModel(REFThemeImage x)
		{
			return new REFThemeImageModel
			{
				Id = x.Id,
				InternalRef = x.InternalRef,
				Image = x.Image,
				Dimension = x.Dimension,
				FixedValue = x.FixedValue,
				Margin = x.Margin,
				ThemeId = x.ThemeId
			};
		}

		private static SECSubjectModel ToSyncModel(SECSubject x)
		{
			return new SECSubjectModel
			{
				Id = x.Id,
				InternalRef = x.InternalRef,
				Title = x.Title
			};
		}

		private static REFSortModel ToSyncModel(REFSort x)
		{
			return new REFSortModel
			{
				Id = x.Id,
				InternalRef = x.InternalRef,
				Title = x.Title,
				Active = x.Active,
				Default = x.Default,
				Order = x.Order,
				SubjectId = x.SubjectId
			};
		}

		private static REFSettingModel ToSyncModel(REFSetting x)
		{
			return new REFSettingModel
			{
				Id = x.Id,
				InternalRef = x.InternalRef,
				Title = x.Title,
				Value = x.Value,
				DataType = x.DataType
			};
		}

		/// <summary>
		/// The entity's Title1, LinkedTitle1, Subject1Id and Subject2Id map onto Title,
		/// LinkedTitle, SubjectId and TargetSubjectId, and Direction is sent as its ToString text.
		/// SerializedSourceItemTypes is left for GetLinkTypesAsync to fill.
		/// </summary>
		private static REFLinkTypeModel ToSyncModel(REFLinkType x)
		{
			return new REFLinkTypeModel
			{
				Id = x.Id,
				Title = x.Title1,
				LinkedTitle = x.LinkedTitle1,
				InternalRef = x.InternalRef,
				Direction = x.Direction.ToString(),
				Active = x.Active,
				Default = x.Default,
				SubjectId = x.Subject1Id,
				TargetSubjectId = x.Subject2Id
			};
		}

		private static REFSupportCategoryModel ToSyncModel(REFSupportCategory x)
		{
			return new REFSupportCategoryModel
			{
				Id = x.Id,
				InternalRef = x.InternalRef,
				Title = x.Title
			};
		}

		/// <summary>
		/// Smart starts true for each favorite. GetFavoritesAsync may clear it, and
		/// UpdateFavoriteSecondaryFilterIds adds secondary filter ids afterwards.
		/// </summary>
		private static REFFavoriteModel ToSyncFavoriteModel(REFFavoriteOld x)
		{
			return new REFFavoriteModel
			{
				Id = x.Id,
				Title = x.Title,
				Label = x.Label,
				InternalRef = x.InternalRef,
				Section = x.Section,
				Order = x.Order,
				Active = x.Active,
				Default = x.Default,
				LinkActive = x.LinkActive,
				LinkDefault = x.LinkDefault,
				PreviewActive = x.PreviewActive,
				PreviewDefault = x.PreviewDefault,
				NestedActive = x.NestedActive,
				NestedDefault = x.NestedDefault,
				RgraphActive = x.RgraphActive,
				RgraphDefault = x.RgraphDefault,
				MatrixActive = x.MatrixActive,
				MatrixDefault = x.MatrixDefault,
				MatrixL1Active = x.MatrixL1Active,
				MatrixL1Default = x.MatrixL1Default,
				MatrixL2Active = x.MatrixL2Active,
				MatrixL2Default = x.MatrixL2Default,
				MatrixL3Active = x.MatrixL3Active,
				MatrixL3Default = x.MatrixL3Default,
				MatrixLXActive = x.MatrixLXActive,
				MatrixLXDefault = x.MatrixLXDefault,
				BuiltIn = x.BuiltIn,
				Smart = true
			};
		}

		/// <summary>
		/// Fixed focal range table, listed by Id, while Order sets the display position: Id 8 has
		/// Order 4 and Id 3 has Order 6. Every entry has Level 1, BuiltIn true and Version 1.
		/// </summary>
		public ICollection<FocalRangeItemModel> GetFocalRanges()
		{
			return new List<FocalRangeItemModel>
			{
				new FocalRangeItemModel { Id = 1, Title = "Individual & Direct Reports", Level = 1, FocalIncluded = true, LevelAbove = 0, LevelBelow = 1, BuiltIn = true, Version = 1, Order = 1 },
				new FocalRangeItemModel { Id = 2, Title = "Individual", Level = 1, FocalIncluded = true, LevelAbove = 0, LevelBelow = 0, BuiltIn = true, Version = 1, Order = 2 },
				new FocalRangeItemModel { Id = 3, Title = "1 Degree", Level = 1, FocalIncluded = true, LevelAbove = 1, LevelBelow = 1, BuiltIn = true, Version = 1, Order = 6 },
				new FocalRangeItemModel { Id = 4, Title = "2 Degrees", Level = 1, FocalIncluded = true, LevelAbove = 2, LevelBelow = 2, BuiltIn = true, Version = 1, Order = 7 },
				new FocalRangeItemModel { Id = 5, Title = "Everything", Level = 1, FocalIncluded = true, LevelAbove = -1, LevelBelow = -1, BuiltIn = true, Version = 1, Order = 8 },
				new FocalRangeItemModel { Id = 6, Title = "Direct Reports", Level = 1, FocalIncluded = false, LevelAbove = 0, LevelBelow = 1, BuiltIn = true, Version = 1, Order = 3 },
				new FocalRangeItemModel { Id = 7, Title = "Manager", Level = 1, FocalIncluded = false, LevelAbove = 1, LevelBelow = 0, BuiltIn = true, Version = 1, Order = 5 },
				new FocalRangeItemModel { Id = 8, Title = "All Reports", Level = 1, FocalIncluded = false, LevelAbove = 0, LevelBelow = -1, BuiltIn = true, Version = 1, Order = 4 }
			};
		}

		/// <summary>
		/// Fixed focal point table listed in Order 1 to 8, which is why Ids 7 and 8 sit between Ids
		/// 3 and 4. Only Id 1 has FocalIncluded true.
		/// </summary>
		public ICollection<FocalPointItemModel> GetFocalRangePoints()
		{
			return new List<FocalPointItemModel>
			{
				new FocalPointItemModel { Id = 1, Title = "My", FocalIncluded = true, LevelAbove = 0, LevelBelow = 0, Version = 1, Order = 1 },
				new FocalPointItemModel { Id = 2, Title = "My Manager", FocalIncluded = false, LevelAbove = 1, LevelBelow = 0, Version = 1, Order = 2 },
				new FocalPointItemModel { Id = 3, Title = "My Direct Reports", FocalIncluded = false, LevelAbove = 0, LevelBelow = 1, Version = 1, Order = 3 },
				new FocalPointItemModel { Id = 7, Title = "My Managers 2 Degrees", FocalIncluded = false, LevelAbove = 2, LevelBelow = 0, Version = 1, Order = 4 },
				new FocalPointItemModel { Id = 8, Title = "My Reports 2 Degrees", FocalIncluded = false, LevelAbove = 0, LevelBelow = 2, Version = 1, Order = 5 },
				new FocalPointItemModel { Id = 4, Title = "My Other Managers", FocalIncluded = false, LevelAbove = -1, LevelBelow = 0, Version = 1, Order = 6 },
				new FocalPointItemModel { Id = 5, Title = "My Other Reports", FocalIncluded = false, LevelAbove = 0, LevelBelow = -1, Version = 1, Order = 7 },
				new FocalPointItemModel { Id = 6, Title = "Other", FocalIncluded = false, LevelAbove = -1, LevelBelow = -1, Version = 1, Order = 8 }
			};
		}
	}
}
