/*
 * Describes one achievement in a latest-changes list, with status, type, last change time, primary
 * owner details and owner count.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Attain.Contract.Dtos
{
    public class SqlLatestAchItemDto
    {
        public int Id { get; set; }
        public string? Title { get; set; }
        public int StatusId { get; set; }
        public string? StatusColor { get; set; } = null;
        public string? StatusTitle { get; set; } = null;
        public bool StatusOpen { get; set; }
        public int TypeId { get; set; }
        public string? TypeTitle { get; set; }
        public DateTime ModifiedAt { get; set; }
        public int? OwnerId { get; set; }
        public string? OwnerTitle { get; set; }
        public string? OwnerLastName { get; set; }
        public bool? OwnerActive { get; set; }
        public string? OwnerStatusColor { get; set; }
        public int OwnerCount { get; set; }

        /// <summary>
        /// Marked NotMapped, so mappers that honor the attribute skip it and the caller must set
        /// it.
        /// </summary>
        [NotMapped]
        public int RowNum { get; set; }
    }
}
