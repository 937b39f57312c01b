/*
 * Manages notes of achievements as a scoped service: most methods hand their arguments to
 * Utility.Notes, while CreateWithDataAsync chains three steps. It creates the note, stores the
 * attachment as a document store file, then writes a join row linking the two ids and returns the
 * note with the stored attachment. The class is declared for export under INotesService and
 * ICoreService with DependencyScope.Scoped.
 */
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Configuration;
using Attain.Core.Contract.Services;
using Attain.Contract.Models;
using Microsoft.Extensions.DependencyInjection;
using System.Threading.Tasks;

namespace Attain.Core.Services
{

	[ServiceFilter]
	[ServiceExport(typeof(INotesService), typeof(ICoreService), DependencyScope.Scoped)]
	public class NotesService : CoreService, INotesService
	{
		public NotesService(CoreDependencies coreDependencies) : base(coreDependencies) { }

		[LogBefore("get the default note")]
		public async Task<NoteModel> GetDefaultAsync()
		{
			return await Utility.Notes.GetDefaultAsync();
		}

		[LogBefore("get note #{id}")]
		public async Task<NoteModel> GetAsync(int id)
		{
			return await Utility.Notes.GetAsync(id);
		}

		[LogBefore("create a note for achievement #{parentAchId}")]
		public async Task<NoteItemModel> CreateNoteAsync(int parentAchId, NoteModel note)
		{
			return await Utility.Notes.CreateNoteAsync(parentAchId, note);
		}

		[LogBefore("create a note with attachment for achievement #{item.AchId}")]
		public async Task<NoteWithAttachmentModel> CreateWithDataAsync(NoteWithAttachmentModel item)
		{
			// Both null checks run before any write, so a missing item or attachment creates
			// nothing.
			System.ArgumentNullException.ThrowIfNull(item, nameof(item));
			System.ArgumentNullException.ThrowIfNull(item.Attachment, nameof(item.Attachment));

			// The note is created first because its Id is needed for the link row; item is passed
			// as the NoteModel to create.
			NoteItemModel note = await Utility.Notes.CreateNoteAsync(item.AchId, item);
			// The attachment is stored second; its Id is the other half of the link.
			AttachmentModel attachment = await Utility.Attachments.CreateDocumentStoreFileAsync(item.Attachment);

			// The link write and result building run synchronously inside Task.Run.
			return await Task.Run(() =>
			{
				// The join row ties the new note Id to the new attachment Id.
				Db.Set<Storage.Entities.CORNoteToAttachment>().Add(new Storage.Entities.CORNoteToAttachment()
				{
					NoteId = note.Id,
					AttachmentId = attachment.Id
				});

				// Only this SaveChanges persists the link; the note and attachment were already
				// created by the earlier calls.
				Db.SaveChanges();

				NoteWithAttachmentModel result = new NoteWithAttachmentModel();
				result.CopyProperties(note, overwriteAll: true);
				// The result carries the stored attachment returned above, not the caller's input
				// Attachment.
				result.Attachment = attachment;
				return result;
			});
		}

		[LogBefore("update note #{note.Id}")]
		public async Task<UpdateModel<NoteItemModel>> UpdateNoteAsync(NoteModel note)
		{
			// Updating is delegated to UpdateNoteItemAsync, which returns the UpdateModel wrapping
			// the note item.
			return await Utility.Notes.UpdateNoteItemAsync(note);
		}

		[LogBefore("delete note #{id} of achievement #{achId}")]
		public async Task<bool> DeleteAsync(int id, int achId, int? indicatorId, string checksum)
		{
			// indicatorId and checksum are passed unchanged to RemoveAsync with the note and
			// achievement ids.
			return await Utility.Notes.RemoveAsync(id, achId, indicatorId, checksum);
		}
	}
}
