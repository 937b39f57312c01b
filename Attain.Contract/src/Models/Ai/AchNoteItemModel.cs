/*
 * Describes one note on an achievement: title, text, type title, author name, last modification
 * time, and a Created flag.
 */
namespace Attain.Contract.Models.Ai;

public class AchNoteItemModel
{
    public int NoteId { get; set; }
    public int AchId { get; set; }
    public string? Title { get; set; }
    public string? Text { get; set; }
    public string? TypeTitle { get; set; }
    public DateTime ModifiedAt { get; set; }
    public string? AuthorName { get; set; }
    public bool Created { get; set; }
}
