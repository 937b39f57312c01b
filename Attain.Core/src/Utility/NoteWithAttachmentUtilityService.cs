/*
 * Turns a note into a note-with-attachment model when a note-to-attachment link exists for it, and
 * otherwise returns the note it was given unchanged. NotesUtilityService uses that difference to
 * tell whether any data was added. An attachment typed "application/octet-stream" is read as an
 * Outlook message through IOutlookFileProvider. It is then stored again as base64 HTML in the
 * encoding that the reader reports.
 */
using Attain.Contract.Models;
using Attain.Core.Contract.Configuration;
using Attain.Core.Contract.Providers;
using Attain.Core.Contract.Utility;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace Attain.Core.Utility
{
    [ServiceFilter]
    [ServiceExport(typeof(INoteWithDataUtilityService), typeof(IUtilityService))]
    public class NoteWithAttachmentUtilityService : UtilityService, INoteWithDataUtilityService
    {
        private readonly IOutlookFileProvider _outlookFileProvider;

        public NoteWithAttachmentUtilityService(CoreDependencies coreDependencies, IOutlookFileProvider outlookFileProvider) : base(coreDependencies)
        {
            _outlookFileProvider = outlookFileProvider;
        }

        public NoteModel GetData(NoteModel note)
        {
            NoteWithAttachmentModel model = null;
            // Only the first link for the note is used, and the attachment entity is loaded
            // together with it.
            var dbModel = Db.Set<CORNoteToAttachment>().Include(x => x.Attachment).FirstOrDefault(x => x.NoteId == note.Id);
            if (dbModel != null)
            {
                model = new NoteWithAttachmentModel();
                model.CopyProperties(note);
                // The name lookup is passed as a delegate, so ToModel can resolve account ids to
                // names with this service's Db.
                var attachment = dbModel.Attachment?.ToModel(GetIndNameByAccId);
                if (attachment != null)
                {
                    model.Attachment = attachment;
                    if (model.Attachment?.MimeType == "application/octet-stream")
                    {
                        try
                        {
                            // A null Data is decoded as an empty byte array rather than failing on
                            // null.
                            var stream = new MemoryStream(Convert.FromBase64String(model.Attachment.Data ?? ""));
                            var htmlText = _outlookFileProvider.ReadMsgEmail(stream, out var encodedValue, false);
                            // The text is encoded with the encoding the reader reported, so the
                            // bytes match the message's own charset. If any step throws, Data and
                            // MimeType are only assigned after the conversion succeeds, so the
                            // attachment keeps its original values.
                            model.Attachment.Data = Convert.ToBase64String(Encoding.GetEncoding(encodedValue).GetBytes(htmlText));
                            model.Attachment.MimeType = "text/html";
                        }
                        catch { }
                    }
                }
            }

            // Returning the same instance when no link exists tells the caller that no extra data
            // was found.
            return model ?? note;
        }

        private string GetIndNameByAccId(int id)
        {
            return Db.GetIndNameByAccId(id);
        }
    }
}
