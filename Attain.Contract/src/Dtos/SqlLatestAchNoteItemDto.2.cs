/*
 * Pairs one note with an achievement row. The Note-prefixed fields describe the note, including
 * who last changed it and an optional proxy id. The other fields describe the achievement's
 * status, type, last change time and owner.
 */
namespace Attain.Contract.Dtos
{
    public class SqlLatestAchNoteItemDto
    {
        public int NoteId { get; set; }
        public string? NoteTitle { get; set; }
        public string? NoteDescription { get; set; }
        /// <summary>
        /// This time belongs to the note and is separate from the achievement's ModifiedAt below.
        /// </summary>
        public DateTime NoteModifiedAt { get; set; }
        public int NoteModifiedBy { get; set; }
        public int? NoteProxyId { get; set; }
        public int Id { get; set; }
        public string? Title { get; set; }
        public int StatusId { get; set; }
        public string? StatusColor { get; set; }
        public string? StatusTitle { get; set; }
        public bool StatusOpen { get; set; }
        public int TypeId { get; set; }
        public string? TypeTitle { get; set; }
        public DateTime ModifiedAt { get; set; }
        public int? OwnerId { get; set; }
        public string? OwnerTitle { get; set; }
        public string? OwnerLastName { get; set; }
        public bool? OwnerActive { get; set; }
        public string? OwnerStatusColor { get; set; }
    }
}
