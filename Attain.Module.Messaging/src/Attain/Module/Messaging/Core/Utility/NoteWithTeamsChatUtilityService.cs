/*
 * Extends a note with its linked Teams chat by loading the CORNoteToTeamsChat link for the note's
 * id together with its chat entity. When a chat is linked, a NoteWithChatModel copy of the note
 * carries the converted chat. Otherwise the original note instance comes back unchanged.
 */
using Attain.Core.Contract.Utility;
using Attain.Contract.Models;
using Attain.Contract.Models.Messaging;
using Attain.Module.Messaging.Storage;
using Attain.Module.Messaging.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Attain.Module.Messaging.Converters.E2M;
using Microsoft.Extensions.DependencyInjection;
using System.Linq;

namespace Attain.Module.Messaging.Core.Utility
{
    [ServiceExport(typeof(INoteWithDataUtilityService), typeof(IMessagingCoreUtilityService))]
    public class NoteWithTeamsChatUtilityService : MessagingCoreUtilityService, INoteWithDataUtilityService
    {
        public NoteWithTeamsChatUtilityService(MessagingCoreDependencies coreDependencies) : base(coreDependencies)
        {
        }

        public NoteModel GetData(NoteModel note)
        {
            return WithChat(note, Db);
        }

        public static NoteModel WithChat(NoteModel note, MessagingDbContext db)
        {
            // Include loads TeamsChat in the same query; if several links exist, only the first is
            // used.
            var noteChat = db.Set<CORNoteToTeamsChat>().Include(x => x.TeamsChat).FirstOrDefault(x => x.NoteId == note.Id);
            if (noteChat?.TeamsChat == null)
                return note;

            // Waits synchronously on the async conversion, because this path returns a NoteModel
            // directly.
            var chat = noteChat.TeamsChat.ToModelAsync(db).GetAwaiter().GetResult();

            var noteWichChat = new NoteWithChatModel() ;
            // The note's values are copied onto the new model before Chat is set, so the result
            // keeps the note's own data.
            noteWichChat.CopyProperties(note, true);
            noteWichChat.Chat = chat;
            return noteWichChat;
        }
    }
}
