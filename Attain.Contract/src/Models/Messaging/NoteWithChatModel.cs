/*
 * Extends NoteModel with an optional Teams chat, null when absent.
 */
namespace Attain.Contract.Models.Messaging;

public class NoteWithChatModel
    : NoteModel
{
    public TeamsChatModel? Chat { get; set; }

    public NoteWithChatModel()
    { }
}
