/*
 * Reads, creates, updates and removes sticky notes tied to achievements and their indicators. Each
 * Async method runs its synchronous counterpart and wraps the result. Get lets each registered
 * INoteWithDataUtilityService replace the loaded note with a richer model. Create and update check
 * the sticky-notes feature, validate the note and check CanAddNotes on the achievement. Remove
 * first checks permission, that the note exists, that it is linked to the achievement and its
 * checksum. It then unlinks the note, deletes it only when no other link remains, and clears
 * pending note notifications for that achievement.
 */
using Attain.Contract.Enums;
using System;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Attain.Contract;
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Configuration;
using Attain.Core.Contract.Misc;
using Attain.Core.Contract.Utility;
using Attain.Storage;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Core.Utility
{
    [ServiceFilter]
    [ServiceExport(typeof(INotesUtilityService), typeof(IUtilityService))]
    public partial class NotesUtilityService : UtilityService, INotesUtilityService
    {
        /// <summary>
        /// The services are lazy, and NoteWithData creates each one only as the enumeration reaches
        /// it.
        /// </summary>
        private readonly IEnumerable<Lazy<INoteWithDataUtilityService>> _noteWithDataUtilityService;
        private IEnumerable<INoteWithDataUtilityService> NoteWithData => _noteWithDataUtilityService.Select(x => x.Value);

        public NotesUtilityService(CoreDependencies coreDependencies, IEnumerable<Lazy<INoteWithDataUtilityService>> noteWithDataUtilityService) : base(coreDependencies)
        {
            _noteWithDataUtilityService = noteWithDataUtilityService;
        }

        public Task<NoteModel> GetDefaultAsync()
        {
            return Task.FromResult(GetDefault());
        }

        [LogBefore("get a default note")]
        public NoteModel GetDefault()
        {
            return new NoteModel { Title = "", Text = "" };
        }

        public Task<NoteModel> GetAsync(int id)
        {
            return Task.FromResult(Get(id));
        }

        [LogBefore("get note #{id} details with attachment")]
        public NoteModel Get(int id)
        {
            AccountContext.Service.ValidateFeature((int)FeatureType.StickyNotesEnabled);

            // Single throws if no note has this id, unlike UpdateNoteItem, which raises an
            // AttainException.
            var model = Db.Set<CORNote>().Include(n => n.NoteToAttachment).Single(x => x.Id == id).ToModel(Db);

            //also find achId and fill the property on the NoteModel
            var achToNote = Db.Set<CORAchToNote>().Where(x => x.NoteId == id).FirstOrDefault();
            // When the note is linked to no achievement, AchId is 0.
            var achId = achToNote?.AchId ?? 0;
            model.AchId = achId;

            // The first service that returns a non-null object other than the model itself wins,
            // so the registration order decides which one applies.
            foreach (var edit in NoteWithData)
            {
                var data = edit.GetData(model);
                if (data != null && data != model) return data;
            }

            return model;
        }

        public NoteItemModel AddNoteItem(CORAch parentAch, NoteItemModel note)
        {
            // Takes the parent entity rather than an id and passes autoSave false, so the caller
            // must call SaveChanges itself.
            return CreateNoteItem(parentAch, null, note, null, false);
        }

        public async Task<NoteItemModel> CreateNoteAsync(int parentAchId, NoteModel note)
        {
            return await Task.FromResult(CreateNote(parentAchId, note));
        }

        public NoteItemModel CreateNote(int parentAchId, NoteModel note)
        {
            // Passing the note's IndicatorId makes a non-null indicator produce an "ndc" note that
            // is also linked to that indicator.
            return CreateNoteItem(null, parentAchId, note, note.IndicatorId);
        }

        [LogBefore("create a note for {parentAch.Id}{parentAchId}")]
        public NoteItemModel CreateNoteItem(CORAch parentAch, int? parentAchId, NoteItemModel note, int? parentIndicatorId = null, bool autoSave = true)
        {
            AccountContext.Service.ValidateFeature((int)FeatureType.StickyNotesEnabled);

            // The permission check runs only for a non-zero id. When only the parentAch entity is
            // given, no check runs here.
            if (parentAchId != null && parentAchId != 0)
                if (!Utility.Security.GetSecuritySettings(parentAchId.Value, "ach").CanAddNotes)
                    throw new AttainException("Missing permission to create notes for this achievement.");

            note.Validate();

            // The note types under subject "not" are loaded once and reused from the cache under
            // this key.
            var types = Cache.Get("note-item-types", () => Db.Set<REFType>()
                .Include(t => t.Subject)
                .Where(t => t.Subject.InternalRef == "not")
                .ToList()
                .Select(e => e.ToItemModelLight(Db)).ToList());

            // If parentIndicatorId is, for example, 5, the type is "ndc" whatever note.Type says.
            // With no indicator and no note.Type, it is "nch".
            var noteTypeInternalId = "nch";
            if (parentIndicatorId != null)
                noteTypeInternalId =  "ndc";
            else
                noteTypeInternalId = note.Type?.InternalId ?? "nch";
            
            var a = AccountContext.Current;

            // A proxy session takes the name from the non-proxy account and the individual id, and
            // the same rule sets CreatedBy below.
            var indName = a.IsProxy
                ? Db.GetIndNameByAccId(a.NonProxyAccount.Id, a.IndividualId)
                : Db.GetIndNameByAccId(a.Id);

            // Type "nst" gives "Status " plus the parent's status title, or "Status change
            // required a note" when there is none. Otherwise a non-blank note.Title is used, then
            // "Approval Note" for "npr", and otherwise "Note by " followed by the author's name.
            var title = noteTypeInternalId == "nst" ? "Status " + (parentAch?.Status?.Title ?? "change required a note") : (!string.IsNullOrWhiteSpace(note.Title) ? note.Title : noteTypeInternalId == "npr" ? "Approval Note" : "Note by " + indName);

            var corNot = new CORNote
            {
                Title = title,
                Description = note.Text,
                CreatedBy = a.IsProxy ? a.NonProxyAccount.Id : a.Id,
                TypeId = types?.FirstOrDefault(x => x.InternalId == noteTypeInternalId)?.Id ?? types?.First(t => t.InternalId == "nch").Id,
                ProxyId = !a.IsProxy ? null : a.IndividualId
            };

            Db.Set<CORNote>().Add(corNot);

            if (parentIndicatorId != null)
            {
                Db.Set<AchIndicatorToNote>().Add(new AchIndicatorToNote
                {
                    IndicatorId = (int)parentIndicatorId,
                    Note = corNot
                });
            }

            // With an id, the link sets AchId and leaves Ach null. With only the entity, it sets
            // the Ach navigation and an AchId of 0, so the relationship to parentAch supplies the
            // key.
            Db.Set<CORAchToNote>().Add(new CORAchToNote
            {
                AchId = parentAchId ?? 0,
                Ach = parentAchId != null ? null : parentAch,
                Note = corNot
            });

            if (autoSave) Db.SaveChanges();

            var model = corNot.ToModel(Db);
            // First throws if TypeId matches no cached type.
            model.Type = types != null ? types.First(t => t.Id == corNot.TypeId) : null;
           
            // AchId on the result is set only when an id was passed, not when only parentAch was
            // given.
            if (parentAchId != null) model.AchId = (int)parentAchId;
            return model;
        }

        public async Task<UpdateModel<NoteItemModel>> UpdateNoteItemAsync(NoteItemModel note)
        {
            return await Task.FromResult(UpdateNoteItem(note));
        }

        [LogBefore("update the note #{note.Id}")]
        public UpdateModel<NoteItemModel> UpdateNoteItem(NoteItemModel note)
        {
            AccountContext.Service.ValidateFeature((int)FeatureType.StickyNotesEnabled);

            note.Validate();

            var corNot = Db.Set<CORNote>().Include(x => x.AchToNote).SingleOrDefault(x => x.Id == note.Id)
                ?? throw new AttainException($"Note #{note.Id} not found.");

            // Only the first achievement link is checked for permission and reported back.
            var achId = corNot.AchToNote?.FirstOrDefault()?.AchId;
            if (achId != null && achId != 0)
                if (!Utility.Security.GetSecuritySettings(achId.Value, "ach").CanAddNotes)
                    throw new AttainException("Missing permission to update notes for this achievement.");

            // As on create, a note without a title keeps the one it has.
            var title = !string.IsNullOrWhiteSpace(note.Title) ? note.Title : corNot.Title;
            // When DetectChanges reports nothing, no save happens, and the unchanged note is still
            // returned with an empty change list.
            var changes = corNot.DetectChanges(title, note.Text);
            if (changes.Count > 0)
            {
                corNot.Title = title;
                corNot.Description = note.Text;
                Db.SaveChanges();
            }

            var model = corNot.ToItemModel(Db);
            if (achId != null) model.AchId = achId.Value;
            return new UpdateModel<NoteItemModel> { Item = model, Changes = changes, AchId = achId };
        }

        public async Task<bool> RemoveAsync(int id, int achId, int? indicatorId, string checksum)
        {
            Remove(id, achId, indicatorId, checksum);
            return await Task.FromResult(true);
        }

        public void Remove(int id, int achId, int? indicatorId, string checksum)
        {
            // An achId of 0 skips the permission check, but the link check below still requires a
            // link with that AchId.
            if (achId != 0)
                if (!Utility.Security.GetSecuritySettings(achId, "ach").CanAddNotes)
                {
                    Log.Warning($"Missing permission to remove note (Id: {id}) in ach (Id: {achId}).");
                    throw new AttainException("Missing permission to remove note.");
                }

            var noteExists = Db.Set<CORNote>().FirstOrDefault(x => x.Id == id) != null;

            if (!noteExists)
            {
                Log.Error($"No note found in the database while deleting note with Id = {id}");
                throw new AttainException("No note found in the database.");
            }

            // The note must be linked to this achievement, so ids from another achievement are
            // rejected.
            if (!Db.Set<CORAchToNote>().Any(x => x.NoteId == id && x.AchId == achId))
            {
                Log.Warning($"Missing permission to remove note (Id: {id}) in ach (Id: {achId}).");
                throw new AttainException("Missing permission to remove note.");
            }

            // The checksum is computed over the note id as text, and either an exact match or
            // IsReverseValid is accepted.
            var model = $"{id}";
            var checksumNow = Crc32.For(model);

            if (!(checksumNow == checksum || Crc32.IsReverseValid(checksumNow, checksum)))
                throw new ValidationException("The request to delete a note is not secured properly.");

            var count = 0;
            if (indicatorId != null)
            {
                // instant case (deleting note from specific indicator)
                count = Db.Set<AchIndicatorToNote>().Count(x => x.NoteId == id && x.IndicatorId != indicatorId);
                Db.Set<AchIndicatorToNote>().RemoveMany(x => x.NoteId == id && x.IndicatorId == indicatorId);
            }
            else
            {
                // whole achievement case:
                // search and delete indicatorToNote instances for each indicator under the ach
                var incIds = Db.Set<CORAchToAchIndicator>().Where(x => x.AchId == achId)
                    .Select(x => x.IndicatorId).ToList();

                if (incIds.Count > 0)
                    Db.Set<AchIndicatorToNote>().RemoveMany(x => x.NoteId == id && incIds.Contains(x.IndicatorId));
            }

            // The count is taken before this achievement's link is removed, so a value of 1 means
            // this link is the note's only achievement link.
            var countAch = Db.Set<CORAchToNote>().Count(x => x.NoteId == id);
            Db.Set<CORAchToNote>().RemoveMany(x => x.NoteId == id && x.AchId == achId);

            // For example, a note on indicators 3 and 4 that is removed for indicator 3 gives
            // count 1, so the note is only unlinked. Removing it for the whole achievement with
            // one achievement link deletes the note and its attachment links.
            if ((indicatorId == null || count == 0) && countAch == 1)
            {
                Db.Set<CORNoteToAttachment>().RemoveMany(x => x.NoteId == id);
                Db.Set<CORNote>().RemoveMany(x => x.Id == id);
            }
            else Log.Info($"Note {id} was not removed because it is linked to more indicators or achievements. It was only unlinked from Indicator {indicatorId?.ToString() ?? "(null)"} and Ach {achId}.");

            // remove pending note added/updated notifications for this note
            var dr = Db.Set<SYSNotify>().Where(x => (x.InternalRef == NotificationConst.NoteAdded ||
                                                     x.InternalRef == NotificationConst.NoteUpdated) &&
                                                     x.AchId == achId).ToList();

            var notifyToRemove = new List<int>();
            foreach (var n in dr)
            {
                try
                {
                    // A notification whose Data fails to parse is logged and kept.
                    var data = JsonConvert.DeserializeObject<dynamic>(n.Data);

                    if (data?.NoteId == id)
                        notifyToRemove.Add(n.Id);
                }
                catch (Exception e)
                {
                    Log.Warning("Exception when removing a note-added/updated notification. Message: " + e.Message + ".");
                }
            }

            // The account links are removed before the notifications they point to.
            Db.Set<CORAccountToNotification>().RemoveMany(x => notifyToRemove.Contains(x.NotificationId));
            Db.Set<SYSNotify>().RemoveMany(x => notifyToRemove.Contains(x.Id));

            Db.SaveChanges();
        }
    }
}
