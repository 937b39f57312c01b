/*
 * Creates, updates, deletes and reads achievement indicators (AchIndicator rows) and their links
 * to achievements and notes. Each public method checks permissions through
 * Utility.Security.GetSecuritySettings, and most also check that the indicators feature is
 * enabled, before touching Db. The Async variants wrap the synchronous methods in Task.FromResult.
 * Deletion by RemoveIndicatorAsync is guarded by a CRC32 checksum of the indicator id and status.
 * It only deletes an indicator or note when no other achievement or indicator still references it.
 */
using Attain.Contract.Enums;
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Misc;
using Attain.Core.Contract.Utility;
using Attain.Storage;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Attain.Core.Utility;

/// <summary>
/// Performs indicators utitlity methods
/// </summary>
[ServiceExport(typeof(IIndicatorsUtilityService), typeof(IUtilityService))]
public class IndicatorsUtilityService : UtilityService, IIndicatorsUtilityService
{
    public IndicatorsUtilityService(CoreDependencies coreDependencies) : base(coreDependencies) { }

    /// <summary>
    /// Adds an indicator to a parent achievement
    /// </summary>
    /// <param name="parentAch">Parent CORAch entity.</param>
    /// <param name="indicator">Indicator to add</param>
    /// <returns>IndicatorItemModel</returns>
    public IndicatorItemModel AddIndicatorItem(CORAch parentAch, IndicatorItemModel indicator) => CreateIndicatorItem(parentAch, null, indicator, false);

    /// <summary>
    /// Creates a indicator
    /// </summary>
    /// <param name="parentAchId">Parent id</param>
    /// <param name="indicator">Indicator</param>
    /// <param name="autoSave">Auto save</param>
    /// <returns>IndicatorItemModel</returns>
    public async Task<IndicatorItemModel> CreateItemAsync(int? parentAchId, IndicatorItemModel indicator, bool autoSave = true)
    => await Task.FromResult(CreateIndicatorItem(null, parentAchId, indicator, autoSave));

    /// <summary>
    /// Creates indicator item
    /// </summary>
    /// <param name="parentAch">Parent CORAch entity.</param>
    /// <param name="parentAchId">Parent AchievementId</param>
    /// <param name="indicator">Indicator</param>
    /// <param name="autoSave">Auto save</param>
    /// <returns>IndicatorItemModel</returns>
    public IndicatorItemModel CreateIndicatorItem(CORAch parentAch, int? parentAchId, IndicatorItemModel indicator, bool autoSave = true)
    {
        AccountContext.Service.ValidateFeature((int)FeatureType.IndicatorsEnabled);

        // The achievement edit check runs only for a real id; a null or 0 parent (as passed by
        // AddIndicatorItem) skips it and relies on the parentAch entity instead.
        if(parentAchId != null && parentAchId != 0)
        {            
            if(Utility.Security.GetSecuritySettings((int)parentAchId, "ach").CanEditAchievement is false)
            {
                throw new AttainException("Missing permission to update this achievement.");
            }
        }

        indicator.Validate();

        // The explicit cast throws InvalidOperationException if indicator.Date is null.
        AchIndicator achIndicator = new()
        {
            Title = indicator.Title,
            DueDate = (DateTime)indicator.Date,
            StatusId = indicator.Status.Id,
            CreatedBy = AccountContext.Current.Id
        };

        Db.Set<AchIndicator>().Add(achIndicator);
        // Both the id and the navigation are set, so the link resolves either from parentAchId or
        // from an unsaved parentAch entity; AchId falls back to 0 when only the entity is given.
        Db.Set<CORAchToAchIndicator>().Add(new CORAchToAchIndicator
        {
            AchId = parentAchId != null ? (int)parentAchId : 0,
            Ach = parentAch,
            Indicator = achIndicator
        });

        // With autoSave false, nothing is persisted here and the caller must call SaveChanges for
        // the indicator and its link.
        if (autoSave)
            Db.SaveChanges();

        var result = achIndicator.ToModel(Db);
        // The caller's Status object is copied onto the result rather than the one ToModel built.
        result.Status = indicator.Status;
        // This writes the new key back into the caller's model; when autoSave is false it may not
        // be the final database key yet.
        indicator.Id = achIndicator.Id;

        return result;
    }

    /// <summary>
    /// Removes an indicator item
    /// </summary>
    /// <param name="achId">Achievement id</param>
    /// <param name="indicatorId">Indicator id</param>
    public void RemoveIndicatorItem(int achId, int indicatorId)
    {
        AccountContext.Service.ValidateFeature((int)FeatureType.IndicatorsEnabled);

        // An achId of 0 skips the achievement check, leaving only the indicator check below.
        if(achId != 0)
        {
            if (Utility.Security.GetSecuritySettings(achId, "ach").CanEditAchievement is false)
                throw new AttainException("Missing permission to remove the indicator.");
        }

        if (Utility.Security.GetSecuritySettings(indicatorId, "indicator").CanEditAchievement is false)
            throw new AttainException("Missing permission to remove the indicator.");

        // Links are removed first, then note links, then the indicator row itself, all in one
        // SaveChanges.
        Db.Set<CORAchToAchIndicator>().RemoveMany(x => x.IndicatorId == indicatorId);
        Db.Set<AchIndicatorToNote>().RemoveMany(x => x.IndicatorId == indicatorId);
        Db.Set<AchIndicator>().RemoveMany(x => x.Id == indicatorId);
        Db.SaveChanges();
    }

    /// <see cref="IIndicatorsUtilityService.RemoveIndicatorAsync"/>
    public async Task<IndicatorModel> RemoveIndicatorAsync(int id, int achId, string checksum)
    {
        AchIndicator indicator = Db.Set<AchIndicator>()
                                   .Include(x => x.Status)
                                   .FirstOrDefault(x => x.Id == id);

        // Permissions are checked before the existence check, so a missing id still goes through
        // GetSecuritySettings first.
        if(Utility.Security.GetSecuritySettings(id, "indicator").CanEditAchievement is false)
        {
            throw new AttainException("Missing permission to remove the indicator.");
        }

        if (achId != 0 && Utility.Security.GetSecuritySettings(achId, "ach").CanEditAchievement is false)
        {
            throw new AttainException("Missing permission to remove the indicator.");
        }

        if (indicator is null)
        {
            Log.Error($"No indicator found in the database while deleting indicator with Id = {id}");
            throw new AttainException("No indicator found in the database.");
        }

        IndicatorModel model = indicator.ToModel(Db);

        // Checksum
        string checksum_to_compare = Crc32.For($"{id}:{model.Status.Id}");
        List<int> removedNotesIds = new();

        // A checksum that matches neither directly nor through Crc32.IsReverseValid ends in a
        // ValidationException and nothing is changed.
        if (checksum_to_compare == checksum || Crc32.IsReverseValid(checksum_to_compare, checksum))
        {
            //check if indicator is linked to more than one ach
            var checkForSecondIndicator = Db.Set<CORAchToAchIndicator>().Count(x => x.IndicatorId == id);

            //remove link to this ach
            Db.Set<CORAchToAchIndicator>().RemoveMany(x => x.IndicatorId == id && x.AchId == achId);

            foreach (var noteId in Db.Set<AchIndicatorToNote>()
                                     .Where(x => x.IndicatorId == id)
                                     .Select(x => x.NoteId).ToList())
            {
                // The note counts are read before this iteration's removals, so a value of 1 means
                // the note had exactly one link of that kind on entry.
                int checkForSecondNote = Db.Set<AchIndicatorToNote>().Count(x => x.NoteId == noteId);
                // Note links are dropped from the indicator only when the indicator itself is
                // about to be deleted; otherwise other achievements still see the note through it.
                if (checkForSecondIndicator == 1)
                    Db.Set<AchIndicatorToNote>().RemoveMany(x => x.NoteId == noteId && x.IndicatorId == id);

                int checkForSecondAchWithNotes = Db.Set<CORAchToNote>().Count(x => x.NoteId == noteId);
                // The note is always unlinked from this achievement, whether or not it survives.
                Db.Set<CORAchToNote>().RemoveMany(x => x.NoteId == noteId && x.AchId == achId);

                // A note is deleted only if it belonged solely to this indicator and solely to
                // this achievement. For example, note 9 linked once to indicator 12 and once to
                // ach 5 gives counts 1, 1 and 1 with no other achievement link, so note 9 is
                // removed.
                if (checkForSecondIndicator == 1 && checkForSecondNote == 1 && checkForSecondAchWithNotes == 1 && !Db.Set<CORAchToNote>().Any(x => x.NoteId == noteId && x.AchId != achId))
                {
                    Db.Set<CORNote>().RemoveMany(x => x.Id == noteId);
                    removedNotesIds.Add(noteId);
                }
                else
                {
                    //Note is used in another indicator or achievement.
                    Log.Info($"Note {noteId} was not removed because it is linked to more indicators or achievements. It was only unlinked from Indicator {id} and Ach {achId}.");
                }
            }

            if (checkForSecondIndicator == 1)
            {
                Db.Set<AchIndicator>().RemoveMany(x => x.Id == id);
            }
            else
            {
                //Indicator is used in another achievement.
                Log.Info($"Indicator {id} was not removed because it is linked to more achievements. It was only unlinked from Ach {achId}.");
            }

            await Db.SaveChangesAsync();

            // The returned model lists only the ids of notes that were actually deleted, not those
            // merely unlinked.
            model.Notes = removedNotesIds.Select(x => new NoteItemModel { Id = x }).ToList();

            return model;
        }
        else
            throw new ValidationException("The request to delete an indicator is not secured properly.");
    }

    /// <summary>
    /// Updates a indicator
    /// </summary>
    /// <param name="indicator">Indicator</param>
    /// <returns>IndicatorItemModel</returns>
    public async Task<IndicatorItemModel> UpdateItemAsync(IndicatorItemModel indicator)
    => await Task.FromResult(UpdateIndicatorItem(indicator));

    /// <summary>
    /// Updates a indicator item
    /// </summary>
    /// <param name="indicator">Indicator item</param>
    /// <returns>IndicatorItemModel</returns>
    public IndicatorItemModel UpdateIndicatorItem(IndicatorItemModel indicator)
    {
        AccountContext.Service.ValidateFeature((int)FeatureType.IndicatorsEnabled);
        // Validation runs before the permission check, so invalid input fails before any security
        // lookup.
        indicator.Validate();

        if(Utility.Security.GetSecuritySettings(indicator.Id, "indicator").CanEditAchievement is false)
        {
            throw new AttainException("Missing permission to update this achievement.");
        }

        AchIndicator achIndicator = Db.Set<AchIndicator>()
                                      .Include(x => x.Status)
                                      .SingleOrDefault(l => l.Id == indicator.Id);
        if (achIndicator is not null)
        {
            achIndicator.Title = indicator.Title;
            achIndicator.DueDate = (DateTime)indicator.Date;
            achIndicator.StatusId = indicator.Status.Id;

            Db.Set<AchIndicator>().Update(achIndicator);
            Db.SaveChanges();
        }

        // A missing indicator is reported only after the update block is skipped, so nothing is
        // saved in that case.
        if (achIndicator is null)
            throw new AttainException("No indicator found in the database.");

        var result = achIndicator.ToModel(Db);
        if (indicator is IndicatorModel model)
        {
            // The result takes the first linked achievement's id, falling back to the id in the
            // caller's model when the indicator has no links.
            result.AchId = achIndicator.AchToIndicator.FirstOrDefault()?.AchId ?? model.AchId;
            if (model.AchId != result.AchId)
            {
                // The caller's model is updated in place so that it agrees with the stored link.
                model.AchId = result.AchId;
            }
        }
        return result;
    }

    /// <summary>
    /// Gets indicator notes.
    /// </summary>
    /// <returns>List of indicator note models.</returns>
    [LogBefore("get indicator notes")]
    public async Task<IList<NoteItemModel>> GetIndicatorNotes(int indicatorId)
    {
        // Reading notes requires view rights only; unlike GetIndicator, no feature check is made
        // here.
        if(Utility.Security.GetSecuritySettings(indicatorId, "indicator").CanViewAchievement is false)
        {
            throw new AttainException($"Missing permission to get indicator notes.");
        }

        // Notes are ordered newest-modified first before being mapped to item models.
        var notes = await Db.Set<AchIndicatorToNote>()
                            .Where(x => x.IndicatorId == indicatorId)
                            .Select(x => x.Note)
                            .OrderByDescending(x => x.ModifiedAt)
                            .ToListAsync();

        return notes.Select(x => x.ToItemModel(Db)).ToList();
    }

    /// <summary>
    /// Gets indicator by Id.
    /// </summary>
    /// <param name="id">Indicator Id.</param>
    /// <returns>Indicator representation.</returns>
    [LogBefore("get indicator by id")]
    public async Task<IndicatorModel> GetIndicatorAsync(int id) => await Task.FromResult(GetIndicator(id));

    /// <summary>
    /// Gets indicator by Id.
    /// </summary>
    /// <param name="id">Indicator Id.</param>
    /// <returns>Indicator representation.</returns>
    [LogBefore("get indicator by id")]
    public IndicatorModel GetIndicator(int id)
    {
        if (Utility.Security.GetSecuritySettings(id, "indicator").CanViewAchievement is false)
        {
            throw new AttainException("Missing permission to get indicator.");
        }

        AccountContext.Service.ValidateFeature((int)FeatureType.IndicatorsEnabled);
        // Single throws if no indicator has this id, rather than returning null.
        AchIndicator indicator = Db.Set<AchIndicator>()
                                   .Include(x => x.Status)
                                   .Include(x => x.AchToIndicator)
                                   .ThenInclude(x => x.Ach)
                                   .ThenInclude(x => x.Status)
                                   .Single(x => x.Id == id);

        IndicatorModel result = indicator.ToModel(Db);
        // When the indicator is linked to several achievements, only the first link's id is used;
        // an unlinked indicator gets 0.
        result.AchId = indicator.AchToIndicator
                                .Select(x => new
                                {
                                    x.AchId,
                                    x.Ach.Agree,
                                    x.Ach.AgreeCount,
                                    x.Ach.HideApproval
                                })
                                .FirstOrDefault()?.AchId ?? 0;

        // Notes are loaded separately from the indicator query, newest-modified first, and mapped
        // after materialising.
        result.Notes = Db.Set<AchIndicatorToNote>()
                         .Where(l => l.IndicatorId == id)
                         .Select(x => x.Note)
                         .OrderByDescending(x => x.ModifiedAt)
                         .ToList()
                         .Select(n => n.ToItemModel(Db))
                         .ToList();
        return result;
    }
}
