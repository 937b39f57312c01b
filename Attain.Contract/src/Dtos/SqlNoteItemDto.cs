/*
 * Describes one note: title, description, type, last change time and who made it, and an optional
 * proxy id.
 */
namespace Attain.Contract.Dtos
{
    public class SqlNoteItemDto
    {
        public int Id { get; set; }
        public string? Title { get; set; }
        public string? Description { get; set; }
        public int TypeId { get; set; }
        public string? TypeTitle { get; set; }
        public DateTime ModifiedAt { get; set; }
        public int ModifiedBy { get; set; }
        public int? ProxyId { get; set; }
    }
}
