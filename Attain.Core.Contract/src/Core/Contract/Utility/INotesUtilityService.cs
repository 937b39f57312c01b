/*
 * Declares note operations: reading a default NoteModel or one by id, creating notes under a
 * parent achievement, updating note items with an UpdateModel result, and removing a note by id
 * with a checksum.
 */
using Attain.Contract.Models;
using Attain.Storage.Entities;
using System.Threading.Tasks;

namespace Attain.Core.Contract.Utility;

public interface INotesUtilityService : IUtilityService, IServiceWithCache
{
    Task<NoteModel> GetDefaultAsync();
    NoteModel GetDefault();
    Task<NoteModel> GetAsync(int id);
    NoteModel Get(int id);

    NoteItemModel AddNoteItem(CORAch parentAch, NoteItemModel note);
    Task<NoteItemModel> CreateNoteAsync(int parentAchId, NoteModel note);
    NoteItemModel CreateNote(int parentAchId, NoteModel note);
    /// <summary>
    /// Both the CORAch and its id are nullable; parentIndicatorId defaults to null and autoSave to
    /// true.
    /// </summary>
    NoteItemModel CreateNoteItem(CORAch? parentAch, int? parentAchId, NoteItemModel note, int? parentIndicatorId = null, bool autoSave = true);

    Task<UpdateModel<NoteItemModel>> UpdateNoteItemAsync(NoteItemModel note);
    UpdateModel<NoteItemModel> UpdateNoteItem(NoteItemModel note);

    Task<bool> RemoveAsync(int id, int achId, int? indicatorId, string checksum);
}
