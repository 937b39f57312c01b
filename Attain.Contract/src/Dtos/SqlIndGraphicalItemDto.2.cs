/*
 * Describes one graph node row with placement fields (type, direct parent, level, secured,
 * filtered) and display fields: title, end date, completion, priority, status and owner. It does
 * not inherit from SqlIndItemDto, so every field is declared here.
 */
namespace Attain.Contract.Dtos
{
    public class SqlIndGraphicalItemDto
    {
        public string? Type { get; set; }
        public int Id { get; set; }
        public int? DirectParentId { get; set; }
        public int? Level { get; set; }
        public bool Secured { get; set; }
        public bool Filtered { get; set; }
        public string? Title { get; set; }
        public DateTime? EndDate { get; set; }
        public int? Complete { get; set; }
        public int? Priority { get; set; }
        public int StatusId { get; set; }
        public string? StatusColor { get; set; } = null;
        public string? StatusTitle { get; set; } = null;
        public bool StatusOpen { get; set; }
        public int? OwnerId { get; set; }
        public string? OwnerTitle { get; set; }
        public bool? OwnerActive { get; set; }
    }
}
