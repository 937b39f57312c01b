/*
 * Builds a NoteWithChatModel from a note entity and a chat model that has already been built. When
 * the note has no type, the type falls back to Id 0, "Teams Chat" and "nct". The author name is
 * looked up through the database context.
 */
using Attain.Contract.Models;
using Attain.Contract.Models.Messaging;
using Attain.Module.Messaging.Storage;
using Attain.Storage.Entities;

namespace Attain.Module.Messaging.Converters.E2M
{
    public static class CORNoteChatExtensions
    {
        public static NoteWithChatModel ToModel(this CORNote corNote, TeamsChatModel chat, MessagingDbContext db) {
            // Created is true only when the creation and modification timestamps are equal,
            // meaning the note was never changed after it was made.
            var result = new NoteWithChatModel {
                Id = corNote.Id,
                Title = corNote.Description ?? string.Empty,
                Text = corNote.Title ?? string.Empty,
                ItemType = new TypItemModel {
                    Type = "not"
                },
                Type = new TypItemModel {
                    Id = corNote.Type?.Id ?? 0,
                    Title = corNote.Type?.Title ?? "Teams Chat",
                    InternalId = corNote.Type?.InternalRef ?? "nct"
                },
                Created = corNote.CreatedAt == corNote.ModifiedAt,
                CreatedAt = corNote.ModifiedAt,
                CreatedBy = Attain.Storage.Entities.E2M.GetNoteAuthorName(db, corNote.ModifiedBy, corNote.ProxyId)
            };

            result.Chat = chat;

            return result;
        }
    }
}
