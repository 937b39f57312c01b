/*
 * Creates, reads and removes achievement progress indicators and their note links through the
 * shared Db context, checking feature access and per-item permissions from Utility.Security before
 * touching data. Creation adds an indicator plus one achievement link row. Single-item removal
 * deletes every link and the indicator outright. Checksum-guarded removal unlinks from one
 * achievement and deletes indicators and notes only when no other link remains. The async wrappers
 * run the synchronous methods and wrap the result with Task.FromResult, so they complete
 * synchronously.
 */
using System.Threading.Tasks;
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Services;
using Attain.Core.Contract.Misc;
using Attain.Core.Contract.Utility;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using System.Linq;
using System.Collections.Generic;
using Exception = System.Exception;
using Attain.Core.Contract.Aspects;
using System.Reflection;
using System.Linq.Expressions;
using Microsoft.Extensions.DependencyInjection;
using Attain.Core.Storage;

namespace Attain.Core
{
	namespace Utility
	{
		[ServiceExport(typeof(IIndicatorsUtilityService), typeof(IUtilityService))]
		public partial class IndicatorsUtilityService : UtilityService, IIndicatorsUtilityService
		{
			public IndicatorsUtilityService(CoreDependencies coreDependencies) : base(coreDependencies)
			{
			}

			public IndicatorItemModel AddIndicatorItem(CORAch parentAch, IndicatorItemModel indicator)
			{
				// Passes the achievement entity instead of an id, so the link gets AchId 0 and EF
				// Core relates it through the Ach navigation; the permission check below is
				// skipped because it runs only for a nonzero id.
				return CreateIndicatorItem(parentAch, null, indicator, false);
			}

			/// <summary>
			/// Creates an indicator.
			/// </summary>
			/// <param name="indicator">The indicator to create.</param>
			/// <param name="parentAchId">An optional parent achievement id.</param>
			/// <param name="autoSave">Defaults to true</param>
			/// <returns>The indicator model.</returns>
			public async Task<IndicatorItemModel> CreateItemAsync(int? parentAchId, IndicatorItemModel indicator, bool autoSave=true)
			{
				return await Task.FromResult(CreateIndicatorItem(null, parentAchId, indicator, autoSave));
			}

			public IndicatorItemModel CreateIndicatorItem(CORAch parentAch, int? parentAchId, IndicatorItemModel indicator, bool autoSave=true)
			{
				AccountContext.Service.ValidateFeature();
				var utilSecurity = Utility.Security;

				// Null and zero both mean "no achievement id", so no achievement permission is
				// checked in those cases.
				if (parentAchId != null && parentAchId != 0 && !utilSecurity.GetSecuritySettings((int)parentAchId, "ach").CanEditAchievement)
					throw new AttainException("Missing permission to update this achievement.");

				indicator.Validate();

				var ind = new AchIndicator
				{
					Title = indicator.Title,
					DueDate = indicator.Date.Value,
					StatusId = indicator.Status.Id
				};
				((Versionable)ind).CreatedBy = AccountContext.Current.Id;
				Db.Set<AchIndicator>().Add(ind);
				// The link row is added in the same unit of work as the indicator, so one
				// SaveChanges writes both.
				Db.Set<CORAchToAchIndicator>().Add(new CORAchToAchIndicator
				{
					AchId = parentAchId ?? 0,
					Ach = parentAch,
					Indicator = ind
				});

				// With autoSave false the rows are only tracked, and the caller's own save commits
				// them.
				if (autoSave)
					Db.SaveChanges();

				var row = ind.ToModel(Db);
				((IndicatorItemModel)row).Status = indicator.Status;

				indicator.Id = ((Versionable)ind).Id;

				return row;
			}

			/// <summary>
			/// Removes an indicator item from the database.
			/// </summary>
			/// <param name="achId">The achievement Id for the indicator item.</param>
			/// <param name="indicatorId">The indicator Id of the indicator item.</param>
			public void RemoveIndicatorItem(int achId, int indicatorId)
			{
				AccountContext.Service.ValidateFeature();

				// An achId of 0 skips the achievement check, but the indicator check below always
				// runs.
				if (achId != 0 && !Utility.Security.GetSecuritySettings(achId, "ach").CanEditAchievement)
					throw new AttainException("Missing permission to remove the indicator.");

				if (!Utility.Security.GetSecuritySettings(indicatorId, "indicator").CanEditAchievement)
					throw new AttainException("Missing permission to remove the indicator.");

				// Removes links to every achievement, not only achId. The rows that reference the
				// indicator are removed before the indicator itself. Notes are unlinked but never
				// deleted here.
				Db.Set<CORAchToAchIndicator>().RemoveMany(x => x.IndicatorId == indicatorId);
				Db.Set<AchIndicatorToNote>().RemoveMany(x => x.IndicatorId == indicatorId);
				Db.Set<AchIndicator>().RemoveMany(x => x.Id == indicatorId);

				Db.SaveChanges();
			}

			public async Task<IndicatorModel> RemoveIndicatorAsync(int id, int achId, string checksum)
			{
				var ind = Db.Set<AchIndicator>()
					.Include(x => x.Status)
					.FirstOrDefault(x => x.Id == id);

				// Permission is checked before the null check, so a missing id still goes through
				// the security lookup first.
				AccountContext.Service.ValidateFeature();

				if (!Utility.Security.GetSecuritySettings(id, "indicator").CanEditAchievement)
					throw new AttainException("Missing permission to remove the indicator.");

				if (achId != 0 && !Utility.Security.GetSecuritySettings(achId, "ach").CanEditAchievement)
					throw new AttainException("Missing permission to remove the indicator.");

				if (ind == null)
				{
					Log.Error($"No indicator found in the database while deleting indicator with Id = {id}");
					throw new AttainException("No indicator found in the database.");
				}

				var result = ind.ToModel(Db);

				// The expected checksum is the CRC of "id:statusId"; for example, id 42 with
				// status 3 hashes "42:3". The request passes if it matches directly or if
				// IsReverseValid accepts it.
				var control = Crc32.For($"{id}:{((IndicatorItemModel)result).Status.Id}");
				var noteIds = new List<int>();
				if (control != checksum && !Crc32.IsReverseValid(control, checksum))
					throw new ValidationException("The request to delete an indicator is not secured properly.");
				// don't remove the indicator if it is linked to other achievements
				var indicatorCount = Db.Set<CORAchToAchIndicator>().Count(x => x.IndicatorId == id);

				Db.Set<CORAchToAchIndicator>().RemoveMany(x => x.IndicatorId == id && x.AchId == achId);
				foreach (var noteId in Db.Set<AchIndicatorToNote>().Where(x => x.IndicatorId == id).Select(x => x.NoteId).ToList())
				{
					// Both counts are taken before unlinking. A note is deleted only when the
					// indicator is removed and the note had exactly one indicator link and one
					// achievement link, to this achievement. Other notes are only unlinked.
					var notesCount = Db.Set<AchIndicatorToNote>().Count(x => x.NoteId == noteId);
					if (indicatorCount == 1)
						Db.Set<AchIndicatorToNote>().RemoveMany(x => x.NoteId == noteId && x.IndicatorId == id);

					var achNotesCount = Db.Set<CORAchToNote>().Count(x => x.NoteId == noteId);
					Db.Set<CORAchToNote>().RemoveMany(x => x.NoteId == noteId && x.AchId == achId);

					if (indicatorCount == 1 && notesCount == 1 && achNotesCount == 1 && !Db.Set<CORAchToNote>().Any(x => x.NoteId == noteId && x.AchId != achId))
					{
						Db.Set<CORNote>().RemoveMany(x => x.Id == noteId);
						noteIds.Add(noteId);
					}
					else
						Log.Info($"Note {noteId} was not removed because it is linked to more indicators or achievements. It was only unlinked from Indicator {id} and Ach {achId}.");
				}

				if (indicatorCount == 1)
				{
					Db.Set<AchIndicator>().RemoveMany(x => x.Id == id);
				}
				else
					Log.Info($"Indicator {id} was not removed because it is linked to more achievements. It was only unlinked from Ach {achId}.");

				// All unlinks and deletions are committed together in this single save.
				await Db.SaveChangesAsync();

				// Replaces the model's notes with just the ids of notes actually deleted, so
				// callers see what was removed rather than the indicator's full note list.
				result.Notes = noteIds.Select(x => new NoteItemModel { Id = x }).ToList();

				return result;
			}

			public async Task<IndicatorItemModel> UpdateItemAsync(IndicatorItemModel indicator)
			{
				return await Task.FromResult(UpdateIndicatorItem(indicator));
			}

			[LogBefore("get indicator notes")]
			public async Task<IList<NoteItemModel>> GetIndicatorNotes(int indicatorId)
			{
				if (!Utility.Security.GetSecuritySettings(indicatorId, "indicator").CanViewAchievement)
					throw new AttainException("Missing permission to get indicator notes.");

				// Filtering and ordering by ModifiedAt run in the query. ToItemModel needs Db, so
				// mapping happens in memory after ToListAsync.
				return (await Db.Set<AchIndicatorToNote>().Include(x => x.Note.Type).Where(x => x.IndicatorId == indicatorId).Select(x => x.Note).OrderByDescending(x => x.ModifiedAt).ToListAsync())
					.Select(x => x.ToItemModel(Db))
					.ToList();
			}

			[LogBefore("get indicator by id")]
			public async Task<IndicatorModel> GetIndicatorAsync(int id)
			{
				return await Task.FromResult(GetIndicator(id));
			}

			[LogBefore("get indicator by id")]
			public IndicatorModel GetIndicator(int id)
			{
				if (!Utility.Security.GetSecuritySettings(id, "indicator").CanViewAchievement)
					throw new AttainException("Missing permission to get indicator.");

				AccountContext.Service.ValidateFeature();

				// Single throws if no indicator has this id. The includes load each link's
				// achievement and its status.
				var indicator = Db
					.Set<AchIndicator>()
						.Include(x => x.AchToIndicator)
						.ThenInclude(x => x.Ach)
						.ThenInclude(x => x.Status)
					.Single(x => x.Id == id);

				// Only AchId is used from the projection. It takes the first link's achievement,
				// or 0 when the indicator has no links.
				var parentAchId = indicator.AchToIndicator.Select(x => new { x.AchId, x.Ach.Agree, x.Ach.AgreeCount, x.Ach.HideApproval }).FirstOrDefault()?.AchId ?? 0;

				var model = indicator.ToModel(Db);

				model.AchId = parentAchId;

				// Same newest-first note query as GetIndicatorNotes, but run synchronously.
				model.Notes = Db.Set<AchIndicatorToNote>().Include(x => x.Note.Type).Where(l => l.IndicatorId == id).Select(x => x.Note).OrderByDescending(x => x.ModifiedAt).ToList().Select(n =>
				{
					return n.ToItemModel(Db);
				}).ToList();
				
				return model;
			}
		}
	}
}
