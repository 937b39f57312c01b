/*
 * Declares note operations: default model, lookup, creation under an achievement, creation with
 * attachment data, update and deletion.
 */
using Attain.Contract.Models;
using System.Threading.Tasks;

namespace Attain.Core.Contract.Services
{
    public interface INotesService : ICoreService, IServiceWithCache
    {
        Task<NoteModel> GetDefaultAsync();

        Task<NoteModel> GetAsync(int id);

        Task<NoteItemModel> CreateNoteAsync(int parentAchId, NoteModel note);
        Task<NoteWithAttachmentModel> CreateWithDataAsync(NoteWithAttachmentModel item);
        Task<UpdateModel<NoteItemModel>> UpdateNoteAsync(NoteModel note);

        /// <summary>
        /// Deletion takes the achievement id, a nullable indicator id and a checksum, and returns a
        /// bool.
        /// </summary>
        Task<bool> DeleteAsync(int id, int achId, int? indicatorId, string checksum);
    }
}
